// Stand-in for the services the MVI plug-in (MVI_Search.Plugins, MVISearchAction) calls over HTTP, none of which can be had here:
// the person index behind the VEIS gateway, the VHA (ESR) and VBA sensitivity services and the audit log service.
// It answers from the people in people.json:
//   POST /veis/mvi/SearchPerson | DeterministicSearch   the people every criterion of the request agrees with
//   POST /veis/mvi/SelectedPerson                       the corresponding ids of the one person the request names
//   GET  /sensitivity/json/SensitivityByPid?...&icn=<icn>                  the ESR answer for the person with that ICN
//   GET  /sensitivity/json/SensitivityBy(Pid|FileNumber)?cssName=&stationNumber=&id=<id>&icn=   the VBA level by id
//   POST /audit/<log>   keeps the JSON body as one line {"Path":..,"Entry":..} in the audit file;  GET /audit lists them
// The sensitivity template that serves both calls (CRM key-value setting sensitive_endpoint) is
//   http://127.0.0.1:18081/sensitivity/xml/SensitivityByPid?cssName=<cssName>&stationNumber=<stationNumber>&id=<pId>&icn=
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web.Script.Serialization;

namespace Veis
{
    /// <summary>
    /// The search criteria the plug-in's PersonSearchRequest, DeterministicSearchRequest and SelectedPersonRequest carry.
    /// </summary>
    [DataContract]
    public class SearchRequest
    {
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string FamilyName { get; set; }
        [DataMember] public string MiddleName { get; set; }
        [DataMember] public string BirthDate { get; set; }
        [DataMember] public string SocialSecurityNumber { get; set; }
        [DataMember] public string Gender { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public string Address { get; set; }
        [DataMember] public string Edipi { get; set; }
        [DataMember] public string ICN { get; set; }
        [DataMember] public string RawValueFromMvi { get; set; }
        [DataMember] public string OrganizationName { get; set; }
    }

    [DataContract]
    public class PersonSearchResponse
    {
        [DataMember] public bool ExceptionOccured { get; set; }
        [DataMember] public string MVIMessage { get; set; }
        [DataMember] public PatientPerson[] Person { get; set; }
    }

    [DataContract]
    public class PatientPerson
    {
        [DataMember] public Name[] NameList { get; set; }
        [DataMember] public CorrespondingIDs[] CorrespondingIdList { get; set; }
        [DataMember] public PatientAddress Address { get; set; }
        [DataMember] public string FullAddress { get; set; }
        [DataMember] public string BranchOfService { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public string RecordSource { get; set; }
        [DataMember] public string GenderCode { get; set; }
        [DataMember] public string BirthDate { get; set; }
        [DataMember] public string SocialSecurityNumber { get; set; }
        [DataMember] public string VeteranSensitivityLevel { get; set; }
        [DataMember] public string EdiPi { get; set; }
        [DataMember] public string FullName { get; set; }
    }

    [DataContract]
    public class Name
    {
        [DataMember] public string NameType { get; set; }
        [DataMember] public string GivenName { get; set; }
        [DataMember] public string FamilyName { get; set; }
        [DataMember] public string MiddleName { get; set; }
    }

    [DataContract]
    public class CorrespondingIDs
    {
        [DataMember] public string AssigningAuthority { get; set; }
        [DataMember] public string AssigningFacility { get; set; }
        [DataMember] public string IdentifierType { get; set; }
        [DataMember] public string PatientIdentifier { get; set; }
        [DataMember] public string RawValueFromMvi { get; set; }
    }

    [DataContract]
    public class PatientAddress
    {
        [DataMember] public string StreetAddressLine { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string State { get; set; }
        [DataMember] public string PostalCode { get; set; }
    }

    [DataContract]
    public class CorrespondingIdsResponse
    {
        [DataMember] public bool ExceptionOccured { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public CorrespondingIDs[] CorrespondingIdList { get; set; }
        [DataMember] public string DateofBirth { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public string FullAddress { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string FamilyName { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string SocialSecurityNumber { get; set; }
        [DataMember] public string OrganizationName { get; set; }
        [DataMember] public string Edipi { get; set; }
        [DataMember] public string ParticipantId { get; set; }
    }

    /// <summary>
    /// One person of people.json: identity, contact, ids, and what the sensitivity services hold about them.
    /// </summary>
    [DataContract]
    public class PersonRecord
    {
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string MiddleName { get; set; }
        [DataMember] public string FamilyName { get; set; }
        [DataMember] public string SocialSecurityNumber { get; set; }
        /// <summary>yyyyMMdd</summary>
        [DataMember] public string BirthDate { get; set; }
        [DataMember] public string GenderCode { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public PatientAddress Address { get; set; }
        [DataMember] public string BranchOfService { get; set; }
        [DataMember] public CorrespondingIDs[] CorrespondingIdList { get; set; }
        [DataMember] public bool SensityFlag { get; set; }
        [DataMember] public string PrimaryEligibility { get; set; }
        [DataMember] public string VeteranSensitivityLevel { get; set; }

        public string FullName { get { return string.Join(" ", new[] { FirstName, MiddleName, FamilyName }.Where(part => !string.IsNullOrEmpty(part))); } }

        /// <summary>The address in the form the plug-in builds its Address criterion: "street city, state zip".</summary>
        public string FullAddress { get { return Address.StreetAddressLine + " " + Address.City + ", " + Address.State + " " + Address.PostalCode; } }

        /// <summary>The identifier from the given authority and facility with the given type, or null.</summary>
        public string Id(string authority, string facility, string type)
        {
            return CorrespondingIdList.Where(id => id.AssigningAuthority == authority && id.AssigningFacility == facility && id.IdentifierType == type)
                .Select(id => id.PatientIdentifier).FirstOrDefault();
        }
    }

    public static class Program
    {
        private static List<PersonRecord> people;
        private static string auditLog;

        public static void Main()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            using (var file = File.OpenRead(Path.Combine(baseDirectory, ConfigurationManager.AppSettings["PeopleFile"])))
            {
                people = (List<PersonRecord>)new DataContractJsonSerializer(typeof(List<PersonRecord>)).ReadObject(file);
            }
            foreach (CorrespondingIDs id in people.SelectMany(person => person.CorrespondingIdList))
            {
                id.RawValueFromMvi = string.Join("^", id.PatientIdentifier, id.IdentifierType, id.AssigningFacility, id.AssigningAuthority, "P");
            }
            auditLog = Path.Combine(baseDirectory, ConfigurationManager.AppSettings["AuditLog"]);

            var listener = new HttpListener();
            listener.Prefixes.Add(ConfigurationManager.AppSettings["Prefix"]);
            listener.Start();
            Console.WriteLine("Veis listening on {0} with {1} people, audit entries in {2}", ConfigurationManager.AppSettings["Prefix"], people.Count, auditLog);
            while (true)
            {
                Answer(listener.GetContext());
            }
        }

        /// <summary>
        /// Answers one call by its method and path; status 401 without the subscription key, 404 for what
        /// is not here, 400 with the reason as text for what cannot be read.
        /// </summary>
        private static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string reply;
            try
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                string[] segments = path.Trim('/').Split('/');
                if (request.HttpMethod == "POST" && path.StartsWith("/veis/mvi/") && segments.Length == 3)
                {
                    if (request.Headers["Ocp-Apim-Subscription-Key"] != ConfigurationManager.AppSettings["SubscriptionKey"])
                    {
                        throw Fail(401, "Missing or wrong Ocp-Apim-Subscription-Key.");
                    }
                    var search = (SearchRequest)Read(typeof(SearchRequest), body);
                    List<PersonRecord> found = people.Where(person => Matches(person, search)).ToList();
                    switch (segments[2])
                    {
                        case "SearchPerson":
                        case "DeterministicSearch":
                            reply = Write(new PersonSearchResponse { Person = found.Select(ToPatientPerson).ToArray() });
                            break;
                        case "SelectedPerson":
                            reply = Write(found.Count == 1 ? ToCorrespondingIds(found[0], search.OrganizationName)
                                : new CorrespondingIdsResponse { Message = found.Count == 0 ? "No person matches the request." : "More than one person matches the request." });
                            break;
                        default:
                            throw Fail(404, "Nothing here.");
                    }
                }
                else if (request.HttpMethod == "GET" && path.StartsWith("/sensitivity/json/") && segments.Length == 3)
                {
                    reply = Sensitivity(segments[2], request.QueryString);
                }
                else if (request.HttpMethod == "POST" && path.StartsWith("/audit/") && segments.Length > 1)
                {
                    var js = new JavaScriptSerializer();
                    string line = js.Serialize(new Dictionary<string, object> { { "Path", path }, { "Entry", js.DeserializeObject(body) } });
                    File.AppendAllText(auditLog, line + "\n");
                    reply = "";
                }
                else if (request.HttpMethod == "GET" && path.TrimEnd('/') == "/audit")
                {
                    reply = File.Exists(auditLog) ? File.ReadAllText(auditLog) : "";
                }
                else
                {
                    throw Fail(404, "Nothing here.");
                }
                context.Response.ContentType = "application/json";
            }
            catch (Exception e)
            {
                context.Response.StatusCode = e.Data.Contains("Status") ? (int)e.Data["Status"] : 400;
                reply = e.Message;
            }
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, path, context.Response.StatusCode);
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>An exception that Answer turns into the given status with the message as text.</summary>
        private static Exception Fail(int status, string message)
        {
            var failure = new InvalidOperationException(message);
            failure.Data["Status"] = status;
            return failure;
        }

        /// <summary>
        /// True when the request names at least one criterion and every criterion it names agrees with the person.
        /// </summary>
        private static bool Matches(PersonRecord person, SearchRequest search)
        {
            string icn = !string.IsNullOrEmpty(search.ICN) ? search.ICN : (search.RawValueFromMvi ?? "").Split('^')[0];
            if (new[] { search.FirstName, search.FamilyName, search.MiddleName, search.Gender, search.Address, search.SocialSecurityNumber,
                search.PhoneNumber, search.BirthDate, search.Edipi, icn }.All(string.IsNullOrEmpty))
            {
                return false;
            }
            return Agrees(search.FirstName, person.FirstName, Text) && Agrees(search.FamilyName, person.FamilyName, Text)
                && Agrees(search.MiddleName, person.MiddleName, Text) && Agrees(search.Gender, person.GenderCode, Text)
                && Agrees(search.Address, person.FullAddress, Text) && Agrees(search.SocialSecurityNumber, person.SocialSecurityNumber, Digits)
                && Agrees(search.PhoneNumber, person.PhoneNumber, Digits) && Agrees(search.BirthDate, person.BirthDate, Date)
                && Agrees(search.Edipi, person.Id("USDOD", "200DOD", "NI"), Text) && Agrees(icn, person.Id("USVHA", "200M", "NI"), Text);
        }

        /// <summary>True when nothing is asked, or the person holds a value that reads the same as the one asked.</summary>
        private static bool Agrees(string asked, string held, Func<string, string> normalize)
        {
            return string.IsNullOrEmpty(asked) || (!string.IsNullOrEmpty(held) && normalize(asked) == normalize(held));
        }

        private static string Text(string value)
        {
            return value.Trim().ToUpperInvariant();
        }

        private static string Digits(string value)
        {
            return new string(value.Where(char.IsDigit).ToArray());
        }

        /// <summary>A date as yyyyMMdd, read from yyyyMMdd, M/d/yyyy or yyyy-MM-dd; other text stays as it is.</summary>
        private static string Date(string value)
        {
            DateTime date;
            return DateTime.TryParseExact(value.Trim(), new[] { "yyyyMMdd", "M/d/yyyy", "yyyy-MM-dd" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date)
                ? date.ToString("yyyyMMdd") : value;
        }

        private static PatientPerson ToPatientPerson(PersonRecord person)
        {
            return new PatientPerson
            {
                NameList = new[] { new Name { NameType = "Legal", GivenName = person.FirstName, MiddleName = person.MiddleName, FamilyName = person.FamilyName } },
                CorrespondingIdList = person.CorrespondingIdList,
                Address = person.Address,
                FullAddress = person.FullAddress,
                BranchOfService = person.BranchOfService,
                PhoneNumber = person.PhoneNumber,
                RecordSource = "MVI",
                GenderCode = person.GenderCode,
                BirthDate = DateTime.ParseExact(person.BirthDate, "yyyyMMdd", null).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                SocialSecurityNumber = person.SocialSecurityNumber,
                VeteranSensitivityLevel = person.VeteranSensitivityLevel,
                EdiPi = person.Id("USDOD", "200DOD", "NI"),
                FullName = person.FullName
            };
        }

        private static CorrespondingIdsResponse ToCorrespondingIds(PersonRecord person, string organizationName)
        {
            return new CorrespondingIdsResponse
            {
                CorrespondingIdList = person.CorrespondingIdList,
                DateofBirth = person.BirthDate,
                PhoneNumber = person.PhoneNumber,
                FullAddress = person.FullAddress,
                FirstName = person.FirstName,
                FamilyName = person.FamilyName,
                FullName = person.FullName,
                SocialSecurityNumber = person.SocialSecurityNumber,
                OrganizationName = organizationName,
                Edipi = person.Id("USDOD", "200DOD", "NI"),
                ParticipantId = person.Id("USVBA", "200CORP", "PI")
            };
        }

        /// <summary>
        /// With an icn: the ESR answer (sensitivity flag, primary eligibility) for that person, 404 when unknown.
        /// Without: the VBA answer for the participant id (SensitivityByPid) or file number (SensitivityByFileNumber)
        /// in id, asked with the user's CSS name and station number; Return1 is left out when the id is unknown.
        /// </summary>
        private static string Sensitivity(string lookup, System.Collections.Specialized.NameValueCollection query)
        {
            var js = new JavaScriptSerializer();
            if (!string.IsNullOrEmpty(query["icn"]))
            {
                PersonRecord person = people.FirstOrDefault(p => p.Id("USVHA", "200M", "NI") == query["icn"]);
                if (person == null)
                {
                    throw Fail(404, "Nothing here.");
                }
                return js.Serialize(new
                {
                    Data = new
                    {
                        EnrollmentDeterminationInfo = new { PrimaryEligibility = new { Type = person.PrimaryEligibility } },
                        SensitivityInfo = new { SensityFlag = person.SensityFlag ? "true" : "false" }
                    }
                });
            }
            if (string.IsNullOrEmpty(query["cssName"]) || string.IsNullOrEmpty(query["stationNumber"]))
            {
                throw new ArgumentException("cssName and stationNumber are required.");
            }
            string facility = lookup == "SensitivityByPid" ? "200CORP" : lookup == "SensitivityByFileNumber" ? "200BRLS" : null;
            if (facility == null)
            {
                throw Fail(404, "Nothing here.");
            }
            PersonRecord known = string.IsNullOrEmpty(query["id"]) ? null : people.FirstOrDefault(p => p.Id("USVBA", facility, "PI") == query["id"]);
            object entry = known == null ? (object)new { } : new { Return1 = new { ScrtyLevelTypeCd = known.VeteranSensitivityLevel } };
            return js.Serialize(new { Data = new[] { entry } });
        }

        private static object Read(Type type, string json)
        {
            return new DataContractJsonSerializer(type).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
        }

        private static string Write(object value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(value.GetType()).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
