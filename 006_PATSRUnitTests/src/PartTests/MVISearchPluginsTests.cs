using System;
using Crm;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using MVI_Search.Plugins;
using MVI_Search.Plugins.Messages;

namespace PartTests
{
    [TestClass]
    public class MVISearchPluginsTests
    {
        private static ContactFindCreateResponse FindCreate(CrmHost host, string person)
        {
            return JsonHelper.Deserialize<ContactFindCreateResponse>(host.Run("FindCreateContactAction", "{\"Person\":" + person + "}"));
        }

        private static Guid SeedContact(CrmHost host, string ssn, bool? sensitive)
        {
            var contact = new Entity("contact");
            contact["governmentid"] = ssn;
            if (sensitive.HasValue)
            {
                contact["ftp_sensitiveveteran"] = sensitive.Value;
            }
            return host.Service.Create(contact);
        }

        [TestMethod]
        public void NewSsnCreatesContactAndSameSsnFindsIt()
        {
            var host = new CrmHost();

            var created = FindCreate(host, "{\"FirstName\":\"Ana\",\"LastName\":\"New\",\"SSN\":\"555000100\",\"VeteranSensitivityLevel\":\"2\"}");
            var again = FindCreate(host, "{\"SSN\":\"555000100\"}");

            var contact = host.Service.Retrieve("contact", created.Id, new ColumnSet(true));
            Assert.AreEqual("Ana", contact["firstname"]);
            Assert.AreEqual("New", contact["lastname"]);
            Assert.AreEqual("555000100", contact["governmentid"]);
            Assert.IsTrue((bool)contact["ftp_sensitiveveteran"]);
            Assert.IsTrue(created.IsSensitive);
            Assert.AreEqual(created.Id, again.Id);
        }

        [TestMethod]
        public void SensitiveOnlyForLevelAboveZero()
        {
            var host = new CrmHost();

            Assert.IsFalse(FindCreate(host, "{\"SSN\":\"555000101\",\"VeteranSensitivityLevel\":\"0\"}").IsSensitive);
            Assert.IsFalse(FindCreate(host, "{\"SSN\":\"555000102\",\"VeteranSensitivityLevel\":\"high\"}").IsSensitive);
        }

        [TestMethod]
        public void SeededContactIsFoundWithItsStoredFlag()
        {
            var host = new CrmHost();
            var flagged = SeedContact(host, "555000001", true);
            var unflagged = SeedContact(host, "555000003", null);

            var found = FindCreate(host, "{\"SSN\":\"555000001\",\"VeteranSensitivityLevel\":\"0\"}");
            Assert.AreEqual(flagged, found.Id);
            Assert.IsTrue(found.IsSensitive);
            found = FindCreate(host, "{\"SSN\":\"555000003\",\"VeteranSensitivityLevel\":\"2\"}");
            Assert.AreEqual(unflagged, found.Id);
            Assert.IsFalse(found.IsSensitive);
        }

        [TestMethod]
        public void DuplicateSsnMissingPersonAndEmptySsnFail()
        {
            var host = new CrmHost();
            SeedContact(host, "555000002", null);
            SeedContact(host, "555000002", null);

            StringAssert.Contains(Assert.ThrowsException<InvalidPluginExecutionException>(() => FindCreate(host, "{\"SSN\":\"555000002\"}")).Message, "Nultiple contacts found for the same SSN");
            StringAssert.Contains(Assert.ThrowsException<InvalidPluginExecutionException>(() => host.Run("FindCreateContactAction", "{}")).Message, "Person Not Specified in Request");
            StringAssert.Contains(Assert.ThrowsException<InvalidPluginExecutionException>(() => FindCreate(host, "{\"SSN\":\"\"}")).Message, "SSN");
        }
    }
}
