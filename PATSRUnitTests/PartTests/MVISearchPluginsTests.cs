/*
 * Runs the plug-in's two actions, FindCreateContactAction and MVISearchAction, inside CrmHost with
 * JSON in and JSON out, and checks the contacts they create and the person rows they answer. The
 * find-or-create tests use a bare host and seed contacts straight through host.Service. The search
 * tests build each host from seed.xml through Seeded, which also sets the run's settings and user.
 * Search turns "attribute=value" strings into the action's query, and Audit reads back the entries
 * the action posted, keeping only this run's by RunUser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Crm;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using MVI_Search.Plugins;
using MVI_Search.Plugins.Messages;
using Row = MVI_Search.Plugins.Models.Person;

namespace PartTests
{
    [TestClass]
    public class MVISearchPluginsTests
    {
        private static ContactFindCreateResponse FindCreate(CrmHost host, string person)
        {
            // Wraps the given person JSON as {"Person": ...}, the input the action reads, and
            // parses its JSON reply; the tests check only the reply's Id and IsSensitive.
            return JsonHelper.Deserialize<ContactFindCreateResponse>(host.Run("FindCreateContactAction", "{\"Person\":" + person + "}"));
        }

        /// <summary>
        /// Creates the contact directly, bypassing the action, with only governmentid set; a null
        /// flag leaves ftp_sensitiveveteran absent rather than false.
        /// </summary>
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
            // The second call gives the SSN alone, so getting the same Id back shows the lookup
            // goes by SSN, not by name.
            var again = FindCreate(host, "{\"SSN\":\"555000100\"}");

            var contact = host.Service.Retrieve("contact", created.Id, new ColumnSet(true));
            Assert.AreEqual("Ana", contact["firstname"]);
            Assert.AreEqual("New", contact["lastname"]);
            Assert.AreEqual("555000100", contact["governmentid"]);
            // A requested level of "2" is stored on the new contact as ftp_sensitiveveteran true.
            Assert.IsTrue((bool)contact["ftp_sensitiveveteran"]);
            Assert.IsTrue(created.IsSensitive);
            Assert.AreEqual(created.Id, again.Id);
        }

        [TestMethod]
        public void SensitiveOnlyForLevelAboveZero()
        {
            var host = new CrmHost();

            // Both a level of "0" and a level that is not a number leave the new contact not
            // sensitive.
            Assert.IsFalse(FindCreate(host, "{\"SSN\":\"555000101\",\"VeteranSensitivityLevel\":\"0\"}").IsSensitive);
            Assert.IsFalse(FindCreate(host, "{\"SSN\":\"555000102\",\"VeteranSensitivityLevel\":\"high\"}").IsSensitive);
        }

        [TestMethod]
        public void SeededContactIsFoundWithItsStoredFlag()
        {
            var host = new CrmHost();
            var flagged = SeedContact(host, "555000001", true);
            var unflagged = SeedContact(host, "555000003", null);

            // An existing contact answers with its stored flag: true here although the request
            // says level 0, and false below for a contact with no flag although the request says
            // level 2.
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

            // Two contacts with one SSN make the lookup fail instead of picking one; a missing
            // Person and an empty SSN fail too.
            StringAssert.Contains(Assert.ThrowsException<InvalidPluginExecutionException>(() => FindCreate(host, "{\"SSN\":\"555000002\"}")).Message, "Nultiple contacts found for the same SSN");
            StringAssert.Contains(Assert.ThrowsException<InvalidPluginExecutionException>(() => host.Run("FindCreateContactAction", "{}")).Message, "Person Not Specified in Request");
            StringAssert.Contains(Assert.ThrowsException<InvalidPluginExecutionException>(() => FindCreate(host, "{\"SSN\":\"\"}")).Message, "SSN");
        }

        /// <summary>
        /// This run's user first name: audit entries of this run carry it, those of earlier runs do not.
        /// </summary>
        private static readonly string RunUser = Guid.NewGuid().ToString("N");

        /// <summary>
        /// A host of stubs/Crm/seed.xml with the given values in its Active Settings record, run by a user named RunUser.
        /// </summary>
        private static CrmHost Seeded(params (string Name, object Value)[] settings)
        {
            // seed.xml is read from the test output folder, so it must be copied there with the
            // build.
            var seed = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml"));
            // First throws when the seed has no record for the entity, so a seed without a
            // systemuser or patsr_setting record fails here.
            Func<string, XElement> record = entity => seed.Elements("record").First(r => (string)r.Attribute("entity") == entity);
            // Audit filters entries by RunUser, so the seeded user's first name must be set before
            // the host is loaded.
            record("systemuser").Elements().First(v => (string)v.Attribute("name") == "firstname").Value = RunUser;
            foreach (var setting in settings)
            {
                // Any value already seeded under the same name is removed first, so each setting
                // appears once.
                record("patsr_setting").Elements().Where(v => (string)v.Attribute("name") == setting.Name).Remove();
                // Only a bool value is written as a "bool" element; any other value becomes a
                // "string" element.
                record("patsr_setting").Add(new XElement(setting.Value is bool ? "bool" : "string", new XAttribute("name", setting.Name), setting.Value));
            }
            var file = Path.GetTempFileName();
            seed.Save(file);
            // CrmHost.Load takes a file path; the temp file is deleted as soon as Load returns or
            // throws, so Load must have read it fully by then.
            try { return CrmHost.Load(file); } finally { File.Delete(file); }
        }

        /// <summary>
        /// Runs MVISearchAction's search of the given type on "attribute=value" criteria and reads its rows.
        /// </summary>
        private static List<Row> Search(CrmHost host, string type, params string[] criteria)
        {
            // Each criterion must contain '=': without one, c[1] throws; with a second '=', the
            // value is cut there ("a=b=c" gives value "b").
            var list = criteria.Select(c => c.Split('=')).Select(c => new Criteria { attribute = c[0], value = c[1] }).ToList();
            return JsonHelper.Deserialize<List<Row>>(host.Run("MVISearchAction", JsonHelper.Serialize(new MVISearchRequest { Query = new MVIQuery { type = type, criteria = list } })));
        }

        /// <summary>
        /// The entries of this run kept by the audit sink, listed beside the MVI_Log address the host's settings name.
        /// </summary>
        private static string[] Audit(CrmHost host)
        {
            // Entities[0] throws when the host has no MVI_Log key-value setting.
            var query = new QueryByAttribute("patsr_kvpsetting") { ColumnSet = new ColumnSet(true) };
            query.AddAttributeValue("patsr_name", "MVI_Log");
            var log = new Uri((string)host.Service.RetrieveMultiple(query).Entities[0]["patsr_value"]);
            // Resolving "." against the MVI_Log address drops its last segment, so an address
            // ending in /audit/<name> becomes /audit/, which lists every entry one per line; the
            // list grows across runs, hence the RunUser filter.
            return new WebClient().DownloadString(new Uri(log, ".")).Split('\n').Where(e => e.Contains(RunUser)).ToArray();
        }

        [TestMethod]
        public void SearchByIdentifierAnswersThePersonOrNoRecordsAndNeedsAQuery()
        {
            var host = Seeded();

            // Single requires exactly one row for a known number.
            var found = Search(host, "SearchByIdentifier", "vetnumber=555010001").Single();
            Assert.AreEqual("Jordan Avery Rivers 555010001 04/12/1970 1010000001V100001 1010000001V100001^NI^200M^USVHA^P",
                string.Join(" ", found.FirstName, found.MiddleName, found.LastName, found.SSN, found.DOBString, found.ICN, found.PatientMviIdentifier));
            // An unknown number does not throw: the answer holds a row whose ExceptionMessage says
            // no records were found.
            StringAssert.Contains(Search(host, "SearchByIdentifier", "vetnumber=555019999").Single(r => r.ExceptionMessage != null).ExceptionMessage, "did not find any records");
            // An input without Query is refused with an exception instead.
            StringAssert.Contains(Assert.ThrowsException<InvalidPluginExecutionException>(() => host.Run("MVISearchAction", "{}")).Message, "Query Not Specified in Request");
        }

        [TestMethod]
        public void SelectedPersonSearchAnswersOneRowPerCorrespondingId()
        {
            // The three criteria name one person by number, ICN and full identifier.
            var rows = Search(Seeded(), "SelectedPersonSearch", "vetnumber=555010001", "icn=1010000001V100001", "patientmviidentifier=1010000001V100001^NI^200M^USVHA^P");

            // One row comes back per corresponding id, in the order of the id list, the ICN first.
            CollectionAssert.AreEqual(new[] { "1010000001V100001", "600100001", "300100001", "1100000001" }, rows.Select(r => r.PatientId).ToArray());
            Assert.IsTrue(rows.All(r => r.SSN == "555010001" && r.LastName == "Rivers" && r.PatientMviIdentifier == "1010000001V100001^NI^200M^USVHA^P"));
            // Every row gets its own non-empty Id.
            Assert.AreEqual(4, rows.Select(r => r.Id).Where(id => id != Guid.Empty).Distinct().Count());
            // Only the row of the 200CORP id carries a FileNumber.
            var filed = rows.Single(r => r.FileNumber != "");
            Assert.AreEqual("200CORP 600100001", filed.SiteId + " " + filed.FileNumber);
        }

        [TestMethod]
        public void DeterministicSearchAnswersThePersonItsCriteriaName()
        {
            // The result is filtered on a non-empty ICN because the answer may also hold rows
            // without one.
            var rows = Search(Seeded(), "DeterministicSearch", "firstname=Morgan", "lastname=Hart", "dobstring=11/30/1982");

            Assert.AreEqual("555010002", rows.Single(r => !string.IsNullOrEmpty(r.ICN)).SSN);
        }

        [TestMethod]
        public void SensitivityMasksEmployeesAndOnVreLeavesOutLevelsAboveTheUsers()
        {
            // With sensitivity retrieval on, the first matching female record comes back masked
            // and the second in clear.
            var sensitive = Seeded(("patsr_retrievesenitivitylevel", true));
            var rows = Search(sensitive, "SearchByIdentifier", "gender=F").Where(r => !string.IsNullOrEmpty(r.ICN));
            CollectionAssert.AreEqual(new[] { "XXXXXXXXX XX/XX/XXXX", "555010004 07/25/1990" }, rows.Select(r => r.SSN + " " + r.DOBString).ToArray());
            var selected = Search(sensitive, "SelectedPersonSearch", "vetnumber=555010004", "icn=1010000004V100004", "patientmviidentifier=1010000004V100004^NI^200M^USVHA^P");
            // Each corresponding-id row carries the sensitivity text the test expects for its
            // site.
            CollectionAssert.AreEqual(new[] { "200M false:false", "200BRLS false:false" }, selected.Select(r => r.SiteId + " " + r.VeteranSensitivityLevel).ToArray());
            // Without the ICN the sensitivity lookup fails, and the search says so.
            Assert.ThrowsException<InvalidPluginExecutionException>(() => Search(sensitive, "SelectedPersonSearch", "vetnumber=555010004", "patientmviidentifier=1010000004V100004^NI^200M^USVHA^P"));

            // The VRE organization name turns on leaving out people whose level is above the
            // user's.
            var vre = Seeded(("patsr_retrievesenitivitylevel", true), ("patsr_veisorganizationname", "VRE"));
            rows = Search(vre, "SearchByIdentifier", "gender=M").Where(r => !string.IsNullOrEmpty(r.ICN));
            // Ellis, after Quinn, has no VBA id: his level is the lowest, not Quinn's.
            CollectionAssert.AreEqual(new[] { "Rivers", "Ellis" }, rows.Select(r => r.LastName).ToArray());
            // The left-out person is still audited, with Accessed false.
            Assert.IsTrue(Audit(vre).Any(e => e.Contains("\"Veteran\":\"Casey Quinn\"") && e.Contains("\"Accessed\":false")));

            // A user without a level sees level 0 only.
            vre.Context.UserId = vre.Service.Create(new Entity("systemuser") { ["firstname"] = RunUser, ["patsr_css_text"] = "POPERATOR",
                ["patsr_stationid"] = new EntityReference("patsr_station", Guid.NewGuid()) { Name = "Springfield Regional Office (317)" } });
            rows = Search(vre, "SearchByIdentifier", "gender=F").Where(r => !string.IsNullOrEmpty(r.ICN));
            // Of the female records, only the one at level 0 is left for a user without a level.
            CollectionAssert.AreEqual(new[] { "Hart" }, rows.Select(r => r.LastName).ToArray());
        }

        [TestMethod]
        public void AuditingPostsRequestAndResponseEntries()
        {
            // Auditing is off unless this setting is true.
            var host = Seeded(("patsr_enableauditing", true));
            Search(host, "SearchByIdentifier", "vetnumber=555010004");

            // Entries are narrowed by SSN so that only those of this search count; both the
            // request entry and the response entry must be there.
            var entries = Audit(host).Where(e => e.Contains("\"SSN\":\"555010004\"")).ToArray();
            Assert.IsTrue(entries.Any(e => e.Contains("\"Type\":\"Request\"")));
            Assert.IsTrue(entries.Any(e => e.Contains("\"Type\":\"Response\"")));
        }
    }
}
