/*
 * Runs a person search against an external service from a workflow activity and writes the matches
 * back as a JSON list of Person rows. Execute deserializes the request, loads connection settings
 * and flags from the "Active Settings" record, and copies the criteria into one of three request
 * kinds through SetQueryString. It sends that request with WebApiUtility.SendReceiveVeisRequest
 * and hands the reply to Map or MapCorrespondingIds, which write Response. A shared Config object
 * carries state between these steps: SetQueryString stores the user name on it, TryGetUserInfo
 * adds station number, CSS name and user sensitivity level, and the mapping and audit methods read
 * them later. Sensitivity checks call HTTP endpoints through WebClient, and optional audit records
 * are posted as JSON.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk;
using System.Runtime.Serialization.Json;
using MVI_Search.Plugins.Models;
using MVI_Search.Plugins.Messages;
using System.Net;
using System.Web.Script.Serialization;
using Microsoft.Xrm.Sdk.Query;
using System.Linq;

namespace MVI_Search.Plugins
{
    /// <summary>
    /// Workflow activity whose single entry point is Execute; Request supplies the JSON search
    /// request and Response receives the JSON result, both read or written through the
    /// CodeActivityContext.
    /// </summary>
    public class MVISearchAction : BaseAction
    {
        /// <summary>
        /// Dispatches on request.Query.type. A type that matches none of the three cases sends
        /// nothing and leaves Response at the empty string set first. Every exception, including
        /// the ArgumentNullException for a missing Query, is rewrapped as
        /// InvalidPluginExecutionException with a message from WebApiUtility.BuildExceptionMessage.
        /// </summary>
        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                // Cleared before any work, so a run that maps nothing returns the empty string.
                Response.Set(context, "");
                using (LocalPluginContext localContext = new LocalPluginContext(context))
                {
                    MVI_Search.Plugins.Messages.MVISearchRequest request = Plugins.JsonHelper.Deserialize<MVI_Search.Plugins.Messages.MVISearchRequest>(Request.Get<string>(context));
                    // Query is required, but its criteria may be null or empty; SetQueryString
                    // then leaves the request's search fields unset.
                    if (request.Query == null)
                    {
                        throw new ArgumentNullException("Query Not Specified in Request");
                    }
                    // pRequest is used only by the SearchByIdentifier branch; the other branches
                    // build their own request types.
                    MVI_Search.Plugins.Messages.PersonSearchRequest pRequest = new PersonSearchRequest();
                    // The two field names pick which setting columns give the service path and the
                    // subscription key; getConfig joins the path onto the base URL.
                    Config config = getConfig(localContext, "patsr_mviserviceurl", "patsr_mvisubscriptionkey");

                    switch (request.Query.type)
                    {
                        case "SearchByIdentifier":
                            
                            // SetQueryString runs first and sets OrganizationName and UserId from
                            // the workflow context; the assignments below then overwrite them with
                            // config.OrgName and InitiatingUserId, so this order matters. The call
                            // also fills config with the user details that Map reads later.
                            SetQueryString(config, localContext, pRequest, request.Query.criteria);
                            pRequest.MessageId = System.Guid.NewGuid().ToString();
                            pRequest.OrganizationName = config.OrgName;
                            pRequest.UserId = localContext.WorkflowExecutionContext.InitiatingUserId;
                            pRequest.Debug = false;
                            pRequest.LogSoap = config.LogSoap;
                            pRequest.LogTiming = config.LogTimer;

                            // The operation name "SearchPerson" picks the service call; the reply
                            // is typed as PersonSearchResponse and goes to Map, which writes
                            // Response.
                            PersonSearchResponse pResponse = WebApiUtility.SendReceiveVeisRequest<MVI_Search.Plugins.Messages.PersonSearchResponse>(localContext, config, "SearchPerson", pRequest);
                            Map(localContext, pResponse, config);
                            break;

                        case "SelectedPersonSearch":
                            // spRequest's static type selects the SelectedPersonRequest overload
                            // of SetQueryString, which maps ICN and the raw identifier instead of
                            // birth, gender, phone and birthplace fields, and posts no request
                            // audit.
                            SelectedPersonRequest spRequest = new SelectedPersonRequest();
                            SetQueryString(config, localContext, spRequest, request.Query.criteria);
                            spRequest.OrganizationName = config.OrgName;
                            spRequest.UserId = localContext.WorkflowExecutionContext.InitiatingUserId;
                            spRequest.MessageId = System.Guid.NewGuid().ToString();
                            spRequest.Debug = false;
                            spRequest.LogSoap = config.LogSoap;
                            spRequest.LogTiming = config.LogTimer;
                            spRequest.noAddPerson = false;

                            // The reply for this operation is a CorrespondingIdsResponse: the
                            // fields of one person together with a list of IDs, not a list of
                            // persons.
                            CorrespondingIdsResponse cpResponse = WebApiUtility.SendReceiveVeisRequest<MVI_Search.Plugins.Messages.CorrespondingIdsResponse>(localContext, config, "SelectedPerson", spRequest);
                            // The request is passed along so MapCorrespondingIds can copy its
                            // RawValueFromMvi into each row and use its ICN for the sensitivity
                            // lookup.
                            MapCorrespondingIds(config, localContext, cpResponse,spRequest);

                            break;

                        case "DeterministicSearch":
                            // Unlike the first two branches, no Debug or logging flags are set on
                            // this request.
                            DeterministicSearchRequest dRequest = new DeterministicSearchRequest();
                            SetQueryString(config, localContext, dRequest, request.Query.criteria);
                            dRequest.OrganizationName = config.OrgName;
                            dRequest.UserId = localContext.WorkflowExecutionContext.InitiatingUserId;
                            dRequest.MessageId = System.Guid.NewGuid().ToString();
                            // DeterministicSearch returns the same reply shape as SearchPerson, so
                            // Map handles both.
                            PersonSearchResponse dResponse = WebApiUtility.SendReceiveVeisRequest<MVI_Search.Plugins.Messages.PersonSearchResponse>(localContext, config, "DeterministicSearch", dRequest);
                            Map(localContext, dResponse, config);
                            break;
                    }


                }
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(WebApiUtility.BuildExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Copies search criteria into a PersonSearchRequest and records the calling user on it and
        /// on config. Attribute names match without regard to case through ToLower. A criterion
        /// with a null attribute, a null value or the literal text "null" is skipped, and a
        /// repeated attribute keeps its last value. With null or empty criteria, or no workflow
        /// context, the method changes nothing, config included. Any exception is rewrapped with
        /// its message.
        /// </summary>
        private void SetQueryString(Config config, LocalPluginContext localContext, PersonSearchRequest request, List<MVI_Search.Plugins.Criteria> criteria)
        {
            try
            {
                if (criteria != null && criteria.Count > 0)
                {
                    if (localContext != null && localContext.WorkflowExecutionContext != null)
                    {
                        request.OrganizationName = localContext.WorkflowExecutionContext.OrganizationName;
                        request.FetchMessageProcessType = "remote";
                        request.UserId = localContext.WorkflowExecutionContext.UserId;
                        // Address parts are gathered separately because they form request.Address
                        // only when all four are present.
                        string houseNumber = string.Empty;
                        string city = string.Empty;
                        string state = string.Empty;
                        string zipCode = string.Empty;

                        foreach (MVI_Search.Plugins.Criteria criterion in criteria)
                        {
                            if (criterion != null && criterion.attribute != null && criterion.value != null && criterion.value != "null")
                            {
                                switch (criterion.attribute.ToLower())
                                {
                                    case "firstname":
                                        request.FirstName = criterion.value;
                                        break;
                                    case "lastname":
                                        request.FamilyName = criterion.value;
                                        break;
                                    case "dobstring":
                                        request.BirthDate = criterion.value;
                                        break;
                                    case "vetnumber":
                                        request.SocialSecurityNumber = criterion.value;
                                        break;
                                    case "middlename":
                                        request.MiddleName = criterion.value;
                                        break;
                                    case "gender":
                                        request.Gender = criterion.value;
                                        break;
                                    case "maidenname":
                                        request.MMN = criterion.value;
                                        break;
                                    case "phone":
                                        request.PhoneNumber = criterion.value;
                                        break;
                                    case "homestreet":
                                        houseNumber = criterion.value;
                                        break;
                                    case "homecity":
                                        city = criterion.value;
                                        break;
                                    case "homestate":
                                        state = criterion.value;
                                        break;
                                    case "homezip":
                                        zipCode = criterion.value;
                                        break;
                                    case "birthcity":
                                        request.POBC = criterion.value;
                                        break;
                                    case "birthstate":
                                        request.POBS = criterion.value;
                                        break;
                                    case "edipi":
                                        request.Edipi = criterion.value;
                                        break;

                                }
                            }
                        }
                        // Example: street "12 Oak St", city "Dayton", state "OH" and zip "45402"
                        // give "12 Oak St Dayton, OH 45402". With any part missing, Address stays
                        // unset rather than partial.
                        if (!string.IsNullOrEmpty(houseNumber) && !string.IsNullOrEmpty(city)
                            && !string.IsNullOrEmpty(state) && !string.IsNullOrEmpty(zipCode))
                        {
                            request.Address = houseNumber + " " + city + ", " + state + " " + zipCode;
                        }
                        // The user name built here is what every audit record carries as UserName;
                        // for VRE organizations TryGetUserInfo also stores station number, CSS
                        // name and user sensitivity level on config.
                        Entity userInfo = TryGetUserInfo(config, localContext);
                        if (userInfo != null)
                        {
                            request.UserFirstName = userInfo["FirstName"].ToString();
                            request.UserLastName = userInfo["LastName"].ToString();
                            config.UserName = request.UserFirstName + " " + request.UserLastName;
                        }


                        // The audit runs before the masked values are cleared below, so it records
                        // the criteria as received, placeholders included.
                        if(config.EnableAuditing)
                        {
                            auditRequest(config, localContext, request);
                        }


                        // A value containing "XXX" matches the mask that HandleSensitivityMasking
                        // writes ("XXXXXXXXX") rather than a searchable number, so it is sent as
                        // empty; a birth date containing "XX/XX", such as "XX/XX/XXXX", is treated
                        // the same way.
                        if (request.SocialSecurityNumber != null && request.SocialSecurityNumber.Contains("XXX"))
                        {
                            request.SocialSecurityNumber = "";
                        }
                        if (request.BirthDate != null && request.BirthDate.Contains("XX/XX"))
                        {
                            request.BirthDate = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to set Query String due to: {0}".Replace("{0}", ex.Message));
            }
        }

        /// <summary>
        /// Variant for SelectedPersonRequest with the same skip and case rules as the other
        /// overload. It maps ICN and the raw identifier and ignores birth date, gender, phone,
        /// maiden name and birthplace. It posts no request audit, and only a masked SSN is cleared.
        /// </summary>
        private void SetQueryString(Config config,LocalPluginContext localContext, SelectedPersonRequest request, List<MVI_Search.Plugins.Criteria> criteria)
        {
            try
            {
                if (criteria != null && criteria.Count > 0)
                {
                    if (localContext != null && localContext.WorkflowExecutionContext != null)
                    {
                        request.OrganizationName = localContext.WorkflowExecutionContext.OrganizationName;
                        request.FetchMessageProcessType = "remote";
                        request.UserId = localContext.WorkflowExecutionContext.UserId;
                        string houseNumber = string.Empty;
                        string city = string.Empty;
                        string state = string.Empty;
                        string zipCode = string.Empty;

                        foreach (MVI_Search.Plugins.Criteria criterion in criteria)
                        {
                            if (criterion != null && criterion.attribute != null && criterion.value != null && criterion.value != "null")
                            {
                                switch (criterion.attribute.ToLower())
                                {

                                    case "edipi":
                                        request.Edipi = criterion.value;
                                        break;
                                    case "firstname":
                                        request.FirstName = criterion.value;
                                        break;
                                    case "lastname":
                                        request.FamilyName = criterion.value;
                                        break;
                                    case "vetnumber":
                                        request.SocialSecurityNumber = criterion.value;
                                        break;
                                    case "middlename":
                                        request.MiddleName = criterion.value;
                                        break;
                                    case "homestreet":
                                        houseNumber = criterion.value;
                                        break;
                                    case "homecity":
                                        city = criterion.value;
                                        break;
                                    case "homestate":
                                        state = criterion.value;
                                        break;
                                    case "homezip":
                                        zipCode = criterion.value;
                                        break;
                                    case "icn":
                                        request.ICN = criterion.value;
                                        break;
                                    // This receives the value that Map stores in
                                    // PatientMviIdentifier and places in each result row's filter
                                    // string.
                                    case "patientmviidentifier":
                                        request.RawValueFromMvi = criterion.value;
                                        break;


                                }
                            }
                        }

                        Entity userInfo = TryGetUserInfo(config, localContext);
                        if (userInfo != null)
                        {
                            request.UserFirstName = userInfo["FirstName"].ToString();
                            request.UserLastName = userInfo["LastName"].ToString();
                            config.UserName = request.UserFirstName + " " + request.UserLastName;
                        }

                        
                        if (request.SocialSecurityNumber != null && request.SocialSecurityNumber.Contains("XXX"))
                        {
                            request.SocialSecurityNumber = "";
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to set Query String due to: {0}".Replace("{0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds Config from the first patsr_setting record named "Active Settings"; with several
        /// matches, the query's result order decides which one is used. Missing boolean columns
        /// read as false and missing text columns as string.Empty. Throws when no such record
        /// exists, and Execute rewraps that exception.
        /// </summary>
        private Config getConfig(LocalPluginContext localContext,
            string servicePathField,
            string subscriptionKeyField)
        {
            Entity setting = null;

            // The column set lists every field this method reads. A column left out here would
            // make setting.Contains return false and fall back to its default.
            QueryByAttribute query = new QueryByAttribute
            {
                ColumnSet = new ColumnSet("patsr_transactiontiming"
                    , "patsr_veisservicebaseurl"
                    , "patsr_veisorganizationname"
                    , "patsr_veisclientsecret"
                    , "patsr_veistenantid"
                    , "patsr_veisclientapplicationid"
                    , "patsr_veisresourceid"
                    , servicePathField
                    , subscriptionKeyField
                    , "patsr_granulartiming"
                    , "patsr_searchlogtiming"
                    , "patsr_searchlogsoap"
                    , "patsr_unexpectedmessage"
                    , "patsr_masksensitiveinfo"
                    , "patsr_retrievesenitivitylevel"
                    , "patsr_enableauditing"
                    )
                ,
                EntityName = "patsr_setting"
            };

            query.AddAttributeValue("patsr_name", "Active Settings");

            EntityCollection settingCollection = localContext.OrganizationService.RetrieveMultiple(query);

            if (settingCollection.Entities.Count > 0)
            {
                setting = settingCollection.Entities[0];

                Config config = new Config
                {
                    OrgOverride = setting.Contains("patsr_veisorganizationname") ? setting["patsr_veisorganizationname"].ToString() : string.Empty,
                    GetSensitiveInfo = setting.Contains("patsr_retrievesenitivitylevel") ? (bool)setting["patsr_retrievesenitivitylevel"] : false,
                    EnableAuditing = setting.Contains("patsr_enableauditing") ? (bool)setting["patsr_enableauditing"] : false,
                    LogTimer = setting.Contains("patsr_searchlogtiming") ? (bool)setting["patsr_searchlogtiming"] : false,
                    LogSoap = setting.Contains("patsr_searchlogsoap") ? (bool)setting["patsr_searchlogsoap"] : false

                };



                // A non-empty organization override wins; otherwise the workflow's own
                // organization name is used. OrgName later decides the VRE and VCL branches.
                config.OrgName = (config.OrgOverride != "" && config.OrgOverride != string.Empty) ? config.OrgOverride : localContext.WorkflowExecutionContext.OrganizationName;

                config.VeisConfiguration =
                    new Models.VeisConfiguration
                    {
                        CRMAuthInfo =
                            new CRMAuthTokenConfiguration
                            {
                                ClientApplicationId = setting.Contains("patsr_veisclientapplicationid") ? setting["patsr_veisclientapplicationid"].ToString() : string.Empty,
                                ClientSecret = setting.Contains("patsr_veisclientsecret") ? setting["patsr_veisclientsecret"].ToString() : string.Empty,
                                TenantId = setting.Contains("patsr_veistenantid") ? setting["patsr_veistenantid"].ToString() : string.Empty,
                                ResourceId = setting.Contains("patsr_veisresourceid") ? setting["patsr_veisresourceid"].ToString() : string.Empty
                            },
                        SvcConfigInfo =
                            new VEISSvcLOBConfiguration
                            {
                                ApimSubscriptionKey = setting.Contains(subscriptionKeyField) ? setting[subscriptionKeyField].ToString() : string.Empty
                            },
                    };

                // Both the base URL and the path column must be present, or SvcLOBServiceUrl is
                // left unset. A single slash joins them: base "a/" or "a" with path "p" both give
                // "a/p". A path that starts with a slash is not trimmed.
                if (setting.Contains("patsr_veisservicebaseurl") && setting.Contains(servicePathField))
                {
                    if (setting["patsr_veisservicebaseurl"].ToString().EndsWith("/"))
                    {
                        config.VeisConfiguration.SvcConfigInfo.SvcLOBServiceUrl = setting["patsr_veisservicebaseurl"].ToString() + setting[servicePathField].ToString();
                    }
                    else
                    {
                        config.VeisConfiguration.SvcConfigInfo.SvcLOBServiceUrl = setting["patsr_veisservicebaseurl"].ToString() + "/" + setting[servicePathField].ToString();
                    }
                }

                return config;
            }
            else
            {
                throw new Exception("There are no Acitve Settings records in the system.");
            }

        }

        /// <summary>
        /// Returns a new systemuser entity that holds only "FirstName" and "LastName", each
        /// string.Empty when the user has no value. For organizations whose name contains VRE in
        /// any case, it also reads station, CSS text and sensitivity level, and writes
        /// StationNumber, CssName and UserSensLevel onto config as a side effect.
        /// </summary>
        private Entity TryGetUserInfo(Config config, LocalPluginContext localContext)
        {
            Entity userInfo = new Entity("systemuser");
            ColumnSet columns = null;
            if (config.OrgName.ToUpper().Contains("VRE"))
            {
                columns = new ColumnSet("firstname", "lastname", "patsr_css_text", "new_sensitivitylevel", "patsr_stationid");
            }
            else
            {
                columns = new ColumnSet("firstname", "lastname");
            }
            // This reads the context's UserId. Execute stamps the outgoing request with
            // InitiatingUserId instead.
            Entity user = localContext.OrganizationService.Retrieve("systemuser", localContext.WorkflowExecutionContext.UserId, columns);

            if (user != null)
            {
                userInfo["FirstName"] = user.Attributes.Contains("firstname") && user.Attributes["firstname"] != null ? user.Attributes["firstname"].ToString() : string.Empty;
                userInfo["LastName"] = user.Attributes.Contains("lastname") && user.Attributes["lastname"] != null ? user.Attributes["lastname"].ToString() : string.Empty;
            }
            if (config.OrgName.ToUpper().Contains("VRE"))
            {
                if (user.Attributes.Contains("patsr_stationid"))
                {
                    var stationReference = (EntityReference)user.Attributes["patsr_stationid"];
                    if (stationReference != null)
                    {
                        // The station number is the text between the first "(" and the first ")"
                        // of the lookup name: for "Office (317)", start is 8 and length is 3,
                        // giving "317".
                        int start = stationReference.Name.IndexOf("(") + 1;
                        int length = stationReference.Name.IndexOf(")") - start;
                        config.StationNumber = stationReference.Name.Substring(start, length);
                    }
                }
                config.CssName = user.Attributes.Contains("patsr_css_text") && user.Attributes["patsr_css_text"] != null ? user.Attributes["patsr_css_text"].ToString(): string.Empty;
                config.UserSensLevel = user.Attributes.Contains("new_sensitivitylevel") && user.Attributes["new_sensitivitylevel"] != null ? user.Attributes["new_sensitivitylevel"].ToString() : string.Empty;
            }
            return userInfo;
        }

        /// <summary>
        /// Turns a person-search reply into JSON rows on Response, returning early with a single
        /// placeholder row for an error or for no matches. Each returned person gets identifiers,
        /// names, address, masking and an optional audit. An exception inside the per-row try drops
        /// only that row, and the loop goes on. Config must already hold the user details that
        /// SetQueryString gathered.
        /// </summary>
        private void Map(LocalPluginContext localContext, PersonSearchResponse response, Config config)
        {


            List<MVI_Search.Plugins.Models.Person> persons = new List<MVI_Search.Plugins.Models.Person>();

            MVI_Search.Plugins.Models.Person newPerson = new MVI_Search.Plugins.Models.Person();

            newPerson.Id = System.Guid.NewGuid();
            newPerson.FullName = string.Empty;

            // An exception whose message contains "correlation does not exist" or "unknown key
            // identifier", in any case, is not treated as an error and falls through to the
            // no-match check below. Any other exception, an exception with an empty message, or a
            // null reply gives the generic error row.
            if (response == null || (response.ExceptionOccured && (string.IsNullOrEmpty(response.MVIMessage) || (!response.MVIMessage.ToLower().Contains("correlation does not exist") && (!response.MVIMessage.ToLower().Contains("unknown key identifier"))))))
            {
                newPerson.Id = System.Guid.NewGuid();
                newPerson.FullName = string.Empty;
                newPerson.ExceptionOccured = true;
                newPerson.ExceptionMessage = "An unexpected error occured during the MVI search. Please try again or contact your system administrator if the problem persists.";
                persons.Add(newPerson);

                Response.Set(localContext.ActivityContext, JsonHelper.Serialize(persons));
                return;

            }
            // A missing or empty Person array, or a null first entry, counts as no match and
            // yields one row carrying the not-found text.
            if (response.Person == null || response.Person.Length == 0 || response.Person[0] == null)
            {

                // ReturnMessage concatenates the two service messages: MVIMessage "A." and
                // CORPDbMessage "B." give "A.B.".
                newPerson.ExceptionMessage = "Your search in MVI did not find any records matching the search criteria.";
                if (!string.IsNullOrEmpty(response.MVIMessage))
                {
                    newPerson.ReturnMessage = response.MVIMessage;
                }
                if (!string.IsNullOrEmpty(response.CORPDbMessage))
                {
                    newPerson.ReturnMessage += response.CORPDbMessage;
                }
                persons.Add(newPerson);

                Response.Set(localContext.ActivityContext, JsonHelper.Serialize(persons));
                return;
            }
            // sensitivityLevel is reset for each person in the VRE branch. sensitiveEndpoint is
            // read once for the whole reply and stays empty when sensitivity lookups are off.
            string sensitivityLevel = "";
            string sensitiveEndpoint = "";
            if (config.GetSensitiveInfo)
            {
                sensitiveEndpoint = getKVPSetting(localContext, "sensitive_endpoint");
            }

            foreach (MVI_Search.Plugins.Messages.PatientPerson person in response.Person)
            {
                newPerson = new MVI_Search.Plugins.Models.Person();
                newPerson.Id = System.Guid.NewGuid();
                newPerson.personId = newPerson.Id;
                // This sets ICN and PatientMviIdentifier first, because the VRE lookup below sends
                // ICN and the filter string later uses PatientMviIdentifier.
                TryGetMviQueryParams(person, newPerson);

                // VRE organizations with sensitivity lookups on take the numeric path: one extra
                // SelectedPerson call per person fetches participant ID, file number and EDIPI,
                // then up to two HTTP calls fetch the level. Every other case takes the level
                // straight from the reply.
                if (!string.IsNullOrEmpty(config.OrgName) && config.OrgName.ToUpper().Contains("VRE")&& config.GetSensitiveInfo)
                {
                    // This service call runs once for each returned person and needs
                    // newPerson.ICN, which TryGetMviQueryParams set above.
                    getMVICorpPidBIRLSFN(config, localContext, newPerson);
                    bool byPid = true;
                    sensitivityLevel = "";
                    // The participant ID is tried first, and the file number is used only when
                    // there is no participant ID. byPid records which one was used, so the
                    // fallback below tries the other.
                    if (newPerson.ParticipantID == "" && newPerson.FileNumber != "")
                    {
                        sensitivityLevel = getSensitivityLevelVBA(config, sensitiveEndpoint, newPerson.FileNumber, false);
                        byPid = false;
                    }
                    else if(newPerson.ParticipantID != "")
                        sensitivityLevel = getSensitivityLevelVBA(config, sensitiveEndpoint, newPerson.ParticipantID, true);

                    if (sensitivityLevel == "")
                    {
                        if (byPid)
                        {
                            sensitivityLevel = getSensitivityLevelVBA(config, sensitiveEndpoint, newPerson.FileNumber, false);
                        }
                        else
                            sensitivityLevel = getSensitivityLevelVBA(config, sensitiveEndpoint, newPerson.ParticipantID, true);
                    }
                    // When neither lookup answers, the level becomes "0", so the comparison below
                    // still has a number.
                    if (sensitivityLevel == "")
                        sensitivityLevel = "0";

                    newPerson.VeteranSensitivityLevel = sensitivityLevel;
                    // A user without a level (config.UserSensLevel is then the empty string) counts as
                    // level 0, the lowest.
                    int.TryParse(config.UserSensLevel, out int userSensLevel);
                    // Convert.ToInt32 throws on a non-numeric level. This line is outside the
                    // per-row try, so such a value ends the whole action through Execute's catch.
                    int veteranLevel = Convert.ToInt32(sensitivityLevel);

                    // Example: user level "2" against veteran level "5" gives 2 < 5, so the
                    // attempt is audited with accessed false and continue skips the rest of this
                    // person's processing. Equal levels pass.
                    if (userSensLevel < veteranLevel)
                    {
                        auditSensitivity(localContext, config, person.FullName, false);
                        newPerson.FirstName = "Sensitive";
                        newPerson.LastName = "Record";
                        continue;
                    }

                }
                else
                {
                    // Outside the VRE path, ParticipantID comes from the reply's own ID list, and
                    // the level and EDIPI are copied as given. This call also sits outside the
                    // per-row try.
                    TryGetCorpInfo(person, newPerson);
                    newPerson.VeteranSensitivityLevel = person.VeteranSensitivityLevel;
                    newPerson.EDIPI = person.EdiPi;
                }


                try
                {
                    if (person.NameList != null)
                    {

                        // NameType comparisons ignore case. Without a "Legal" entry, the first
                        // name in the list stands in; an "Alias" entry only feeds the Alias text.
                        MVI_Search.Plugins.Messages.Name legalName = person.NameList.FirstOrDefault(v => v.NameType.Equals("Legal", System.StringComparison.OrdinalIgnoreCase));
                        MVI_Search.Plugins.Messages.Name aliasName = person.NameList.FirstOrDefault(v => v.NameType.Equals("Alias", System.StringComparison.OrdinalIgnoreCase));


                        if (legalName != null)
                        {
                            newPerson.FirstName = legalName.GivenName;
                            newPerson.LastName = legalName.FamilyName;
                            newPerson.MiddleName = legalName.MiddleName;
                        }
                        else
                        {
                            legalName = person.NameList.FirstOrDefault();
                            if (legalName != null)
                            {
                                newPerson.FirstName = legalName.GivenName;
                                newPerson.LastName = legalName.FamilyName;
                                newPerson.MiddleName = legalName.MiddleName;
                            }
                        }
                        newPerson.Alias = TryGetAlias(aliasName);
                    }

                    // Missing parts become empty but keep their spaces: first "Ann", no middle
                    // name and last "Lee" give "Ann  Lee".
                    newPerson.FullName = FullNameBuilder(newPerson.FirstName, newPerson.MiddleName, newPerson.LastName);

                    // The parts are joined only when each is non-empty; otherwise the reply's own
                    // FullAddress is used. Example: "1 Elm St", "Troy", "NY" and "12180" give "1
                    // Elm St Troy NY 12180".
                    if (person.Address != null && person.Address.StreetAddressLine != "" && person.Address.State != "" && person.Address.City != "" && person.Address.State != "" && person.Address.PostalCode != "")
                        newPerson.FullAddress = person.Address.StreetAddressLine + " " + person.Address.City + " " + person.Address.State + " " + person.Address.PostalCode;
                    else
                        newPerson.FullAddress = person.FullAddress;
                    newPerson.BranchOfService = person.BranchOfService;
                    newPerson.PrimaryPhone = person.PhoneNumber;
                    newPerson.RecordSource = person.RecordSource;
                    newPerson.Gender = person.GenderCode;
                    newPerson.DeceasedDate = person.DeceasedDate;
                    newPerson.IdentityTheft = person.IdentifyTheft;
                    newPerson.url = person.Url;
                    // Every row carries the same combined service messages.
                    newPerson.ReturnMessage = response.MVIMessage + response.CORPDbMessage;
                    // The filter selects records by PatientMviIdentifier with search type
                    // SelectedPersonSearch, the same query type that Execute handles in its second
                    // branch.
                    newPerson.url = " & select=*&$filter=patsr_PatientMviIdentifier eq '" + newPerson.PatientMviIdentifier + "' and patsr_SearchType eq 'SelectedPersonSearch'";

                    // Masking runs before auditing, so the audit record carries the masked DOB and
                    // SSN whenever the lookup says to hide them.
                    HandleSensitivityMasking(config, person, newPerson, sensitiveEndpoint);

                    // With auditing on, each row is posted separately before it is added. A failed
                    // post throws inside the per-row try and drops that row.
                    if (config.EnableAuditing)
                    {
                        auditPersonResponse(config, localContext, newPerson);
                    }
                    persons.Add(newPerson);

                }
                catch (Exception)
                {

                }
            }

            // This is reached after the loop; when every row failed, the serialized list is empty.
            Response.Set(localContext.ActivityContext, JsonHelper.Serialize(persons));
        }


        /// <summary>
        /// Turns the corresponding-IDs response into one Person row per ID, all sharing the same
        /// name, birth date and contact details. Every exception is passed on to Execute, which
        /// rewraps it for the caller.
        /// </summary>
        private void MapCorrespondingIds(Config config, LocalPluginContext localContext, CorrespondingIdsResponse response, SelectedPersonRequest request)
        {

            try
            {

                List<MVI_Search.Plugins.Models.Person> persons = new List<MVI_Search.Plugins.Models.Person>();



                MVI_Search.Plugins.Models.Person newPerson = new MVI_Search.Plugins.Models.Person();
                newPerson.Id = System.Guid.NewGuid();
                newPerson.FullName = string.Empty;

                // The error flag is set before the empty-list check, so an error reply with no IDs
                // returns a row that is both flagged and carries response.Message.
                if (response.ExceptionOccured)
                {
                    newPerson.ExceptionOccured = true;
                    newPerson.ExceptionMessage = "An unexpected error occured during the MVI search. Please try again or contact your system administrator if the problem persists.";
                }


                if (response.CorrespondingIdList == null || !response.CorrespondingIdList.Any())
                {
                    newPerson.ReturnMessage = response.Message;

                    persons.Add(newPerson);

                    Response.Set(localContext.ActivityContext, JsonHelper.Serialize(persons));
                    return;
                }

                // This is reached only with a non-empty ID list. The error row gets the service
                // message, and no rows are built from the IDs.
                if (response.ExceptionOccured)
                {
                    newPerson.Id = System.Guid.NewGuid();
                    newPerson.FullName = string.Empty;

                    newPerson.ReturnMessage = response.Message;

                    persons.Add(newPerson);

                    Response.Set(localContext.ActivityContext, JsonHelper.Serialize(persons));
                    return;



                }

                string sensitivityLevel = string.Empty;
                // The level is looked up once for the request's ICN and shared by every row,
                // because all rows describe the same person.
                if (config.GetSensitiveInfo) {
                    string url = getKVPSetting(localContext, "sensitive_endpoint");
                    sensitivityLevel = getSensitivityLevelVHA(url, request.ICN);
                }
 
                string allIds = string.Empty;


                foreach (MVI_Search.Plugins.Messages.CorrespondingIDs patientID in response.CorrespondingIdList)
                {
                    Guid rowId = System.Guid.NewGuid();
                    // Each ID becomes its own row, with one new Guid used as both Id and personId.
                    // FormatDate turns "19800131" into "01/31/1980", while MVIDOBString keeps the
                    // raw value.
                    MVI_Search.Plugins.Models.Person newPatientById = new MVI_Search.Plugins.Models.Person()
                    {
                        Id = rowId,
                        personId = rowId,
                        SiteId = patientID.AssigningFacility,
                        DOBString = FormatDate(response.DateofBirth),
                        MVIDOBString = response.DateofBirth,
                        PrimaryPhone = response.PhoneNumber,
                        FullAddress = response.FullAddress,
                        FirstName = response.FirstName,
                        LastName = response.FamilyName,
                        PatientMviIdentifier = request.RawValueFromMvi,
                        PatientId = patientID.PatientIdentifier,
                        FullName = response.FullName,
                        VeteranSensitivityLevel = sensitivityLevel
                    };
                    //For Auditing
                    allIds =  allIds == string.Empty ? patientID.RawValueFromMvi : allIds + ";" + patientID.RawValueFromMvi;

                    // An ID whose facility contains CORP, with authority USVBA and type PI, also
                    // supplies the row's file number; a DOD facility with USDOD and NI supplies
                    // the EDIPI.
                    if (patientID.AssigningFacility.Contains("CORP") && patientID.AssigningAuthority == "USVBA" && patientID.IdentifierType == "PI")
                    {
                        newPatientById.FileNumber = patientID.PatientIdentifier;
                    }
                    if(newPatientById.EDIPI == "" && patientID.AssigningFacility.Contains("DOD") && patientID.AssigningAuthority == "USDOD" && patientID.IdentifierType == "NI")
                    {
                        newPatientById.EDIPI = patientID.PatientIdentifier;
                    }
                    newPatientById.SSN = response.SocialSecurityNumber;
                    persons.Add(newPatientById);
                    // The list is serialized on every pass. The value left in Response after the
                    // loop holds all rows.
                    Response.Set(localContext.ActivityContext, JsonHelper.Serialize(persons));

                    
                }
                // allIds joins every raw value with ";", for example "a;b;c" for three IDs, and
                // the audit sends it as one field.
                if (config.EnableAuditing)
                {
                    auditSelectedPersonResponse(config, localContext, response, allIds);
                }
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault>)
            {
                throw;
            }
            catch (System.NullReferenceException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Posts one audit record for a selected-person reply. The URL comes from the "MVI_Log2"
        /// setting only when config.AuditUrl is empty; once filled, config.AuditUrl is reused by
        /// every later audit on the same config.
        /// </summary>
        private void auditSelectedPersonResponse(Config config, LocalPluginContext localContext, CorrespondingIdsResponse response, string ids)
        {
            if (config.AuditUrl == "")
                config.AuditUrl = getKVPSetting(localContext, "MVI_Log2");

            var json = new JavaScriptSerializer().Serialize(new MVILog2
            {
                Organization_Name = response.OrganizationName,
                CreatedOn = DateTime.UtcNow,
                DOB = response.DateofBirth,
                EDIPI = response.Edipi,
                ICN = response.ParticipantId,
                IDs = ids,
                Phone = response.PhoneNumber,
                SSN = response.SocialSecurityNumber,
                UserName = config.UserName,
                SessionId = new Guid().ToString()
            });

            handleRequest(config.AuditUrl, json, "MVILog2");
        }

        /// <summary>
        /// The value of the key-value setting record with the given name, or string.Empty when there is none.
        /// </summary>
        private string getKVPSetting(LocalPluginContext localContext, string name)
        {
            QueryByAttribute query = new QueryByAttribute { ColumnSet = new ColumnSet("patsr_value"), EntityName = "patsr_kvpsetting" };
            query.AddAttributeValue("patsr_name", name);
            EntityCollection settingCollection = localContext.OrganizationService.RetrieveMultiple(query);
            // Only the first match is read, so duplicate names resolve to whichever record the
            // query returns first; a record without patsr_value also gives string.Empty.
            return settingCollection.Entities.Count > 0 && settingCollection.Entities[0].Contains("patsr_value") ? settingCollection.Entities[0]["patsr_value"].ToString() : string.Empty;
        }

        /// <summary>
        /// Decides DOBString and SSN for a row. A lookup happens only when sensitivity lookups are
        /// on, the row has an ICN, the endpoint is set and the organization is not VRE. The
        /// "flag:employee" result is then stored as the row's level and decides masking. Without a
        /// lookup, the reply's values are copied unmasked.
        /// </summary>
        private void HandleSensitivityMasking(Config config, MVI_Search.Plugins.Messages.PatientPerson person, MVI_Search.Plugins.Models.Person newPerson, string url)
        {
            if (config.GetSensitiveInfo && newPerson.ICN != "" && url != "" && !config.OrgName.ToUpper().Contains("VRE"))
            {
                string sensitivityResult = getSensitivityLevelVHA(url, newPerson.ICN);
                newPerson.VeteranSensitivityLevel = sensitivityResult;
                // For VCL organizations any true part masks: "true:false", "true:true" and,
                // through the next branch, "false:true". Elsewhere only the employee part counts,
                // so "true:false" stays visible. "false:false" is unmasked in every organization.
                if (config.OrgName.ToUpper().Contains("VCL") && (sensitivityResult == "true:false" || sensitivityResult == "true:true"))
                {
                    newPerson.DOBString = "XX/XX/XXXX";
                    newPerson.SSN = "XXXXXXXXX";
                }
                else if (sensitivityResult == "true:true" || sensitivityResult == "false:true")
                {
                    newPerson.DOBString = "XX/XX/XXXX";
                    newPerson.SSN = "XXXXXXXXX";
                }
                else
                {
                    newPerson.DOBString = person.BirthDate;
                    newPerson.SSN = person.SocialSecurityNumber;
                }
            }
            else
            {
                newPerson.DOBString = person.BirthDate;
                newPerson.SSN = person.SocialSecurityNumber;
            }
        }

        /// <summary>
        /// Returns "Given Family" joined by one space, or string.Empty for a null alias or on any
        /// exception.
        /// </summary>
        private static string TryGetAlias(MVI_Search.Plugins.Messages.Name aliasName)
        {
            try
            {
                if (aliasName == null)
                {
                    return string.Empty;
                }
                string alias = string.Format("{0} {1}", aliasName.GivenName, aliasName.FamilyName);
                return alias;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets ParticipantID from the reply's own ID list. A USVBA PI entry at facility 200CORP is
        /// preferred, then any USVBA PI entry, else string.Empty. Authority and type compare
        /// without case; facility compares exactly. Failures are rewrapped as
        /// InvalidPluginExecutionException and reach Execute, because Map calls this outside its
        /// per-row try.
        /// </summary>
        private static void TryGetCorpInfo(MVI_Search.Plugins.Messages.PatientPerson person, MVI_Search.Plugins.Models.Person newPerson)
        {
            try
            {
                if (person.CorrespondingIdList == null || !person.CorrespondingIdList.Any())
                {
                    newPerson.ParticipantID = string.Empty;

                }
                else

                {
                    var correspondingID = person.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVBA", System.StringComparison.InvariantCultureIgnoreCase) && v.AssigningFacility != null && v.AssigningFacility == "200CORP" && v.IdentifierType != null && v.IdentifierType.Equals("PI", System.StringComparison.InvariantCultureIgnoreCase));
                    if (correspondingID == null)
                    {
                        correspondingID = person.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVBA", System.StringComparison.InvariantCultureIgnoreCase) && v.IdentifierType != null && v.IdentifierType.Equals("PI", System.StringComparison.InvariantCultureIgnoreCase));

                    }
                    newPerson.ParticipantID = correspondingID != null ? correspondingID.PatientIdentifier : string.Empty;

                }




            }
            catch (ArgumentNullException aEx)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", aEx.Message));
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> sEx)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", sEx.Message));
            }
            catch (System.NullReferenceException nrEx)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", nrEx.Message));
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", ex.Message));
            }
        }

        /// <summary>
        /// Sets ICN and PatientMviIdentifier from one chosen entry: a USVHA entry at facility 200M
        /// with type NI is preferred, then any USVHA PI entry. ICN takes PatientIdentifier and
        /// PatientMviIdentifier takes RawValueFromMvi; with no list or no match, both are
        /// string.Empty. Map calls this outside its per-row try, so its rewrapped exceptions end
        /// the action.
        /// </summary>
        private static void TryGetMviQueryParams(MVI_Search.Plugins.Messages.PatientPerson person, MVI_Search.Plugins.Models.Person newPerson)
        {
            try
            {
                if (person.CorrespondingIdList == null || !person.CorrespondingIdList.Any())
                {
                    newPerson.PatientMviIdentifier = string.Empty;
                    newPerson.ICN = string.Empty;
                }
                else
                {
                    var correspondingId = person.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVHA", System.StringComparison.InvariantCultureIgnoreCase) && v.AssigningFacility != null && v.AssigningFacility == "200M" && v.IdentifierType != null && v.IdentifierType.Equals("NI", System.StringComparison.InvariantCultureIgnoreCase));
                    if (correspondingId == null)
                    {
                        correspondingId = person.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVHA", System.StringComparison.InvariantCultureIgnoreCase) && v.IdentifierType != null && v.IdentifierType.Equals("PI", System.StringComparison.InvariantCultureIgnoreCase));

                    }
                    newPerson.PatientMviIdentifier = correspondingId != null ? correspondingId.RawValueFromMvi : string.Empty;
                    newPerson.ICN = correspondingId != null ? correspondingId.PatientIdentifier : string.Empty;
                }

            }
            catch (ArgumentNullException aEx)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", aEx.Message));
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> sEx)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", sEx.Message));
            }
            catch (System.NullReferenceException nrEx)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", nrEx.Message));
            }
            catch (Exception ex)
            {
                throw new InvalidPluginExecutionException(
                    "Unable to Get MVI Query Params due to: {0}".Replace("{0}", ex.Message));
            }
        }

        /// <summary>
        /// Reorders an eight-character yyyyMMdd string into MM/dd/yyyy: "19800131" gives
        /// "01/31/1980". Null, blank or any other length is returned as is, and the digits are not
        /// checked.
        /// </summary>
        private string FormatDate(string date)
        {
            if (date != "" && !string.IsNullOrWhiteSpace(date) && date.Length == 8)
            {
                return date.Substring(4, 2) + "/" + date.Substring(6, 2) + "/" + date.Substring(0, 4);
            }

            return date;
        }

        /// <summary>
        /// Calls the endpoint with the ICN appended and returns "flag:employee", both parts in
        /// lower case, such as "true:false". The employee part is true only when the primary
        /// eligibility type is EMPLOYEE, in any case.
        /// </summary>
        private string getSensitivityLevelVHA(string url, string icn)
        {
            // Every "xml" in the endpoint becomes "json" and the "{0}" placeholder is removed, so
            // a template ending in "{0}" gets the ICN appended in its place.
            url = url.Replace("xml", "json");

            url = url.Replace("{0}", "");
            using (WebClient client = new WebClient())
            {
                string jsonResponse = client.DownloadString(url + icn);
                JavaScriptSerializer js = new JavaScriptSerializer();
                ESRSensitiveObject results = js.Deserialize<ESRSensitiveObject>(jsonResponse);
                if (results.Data.EnrollmentDeterminationInfo != null && results.Data.EnrollmentDeterminationInfo.PrimaryEligibility != null && results.Data.EnrollmentDeterminationInfo.PrimaryEligibility.Type != null && results.Data.EnrollmentDeterminationInfo.PrimaryEligibility.Type.ToUpper() == "EMPLOYEE")
                {
                    return results.Data.SensitivityInfo.SensityFlag.ToLower() + ":true";
                }
                else
                {
                    return results.Data.SensitivityInfo.SensityFlag.ToLower() + ":false";
                }
            }
        }
        /// <summary>
        /// Fills the endpoint template and returns the security level code of the first data item,
        /// or "" when that item has no Return1. Passing byPid false swaps "SensitivityByPid" for
        /// "SensitivityByFileNumber", so one setting serves both lookups. CssName and StationNumber
        /// come from config, set earlier by TryGetUserInfo.
        /// </summary>
        private string getSensitivityLevelVBA(Config config, string url, string pId, bool byPid)
        {

            if(!byPid)
                url = url.Replace("SensitivityByPid", "SensitivityByFileNumber");

            url = url.Replace("xml", "json");
            url = url.Replace("<cssName>", config.CssName);
            url = url.Replace("<stationNumber>", config.StationNumber);
            url = url.Replace("<pId>", pId);
            using (WebClient client = new WebClient())
            {
                string jsonResponse = client.DownloadString(url);
                JavaScriptSerializer js = new JavaScriptSerializer();
                SensitiveObject results = js.Deserialize<SensitiveObject>(jsonResponse);
                return results.Data[0].Return1 == null ? "" : results.Data[0].Return1.ScrtyLevelTypeCd;
            }
        }

        /// <summary>
        /// Fetches the person's ID list with a SelectedPerson call keyed on the ICN. It fills
        /// ParticipantID (200CORP preferred), FileNumber (200BRLS preferred) and EDIPI (200DOD with
        /// NI preferred), each falling back to any entry of the same authority and type. The call
        /// itself is outside the try, so its failures propagate; errors while picking IDs are
        /// caught and ignored, which leaves earlier values. With an empty list nothing changes.
        /// </summary>
        private void getMVICorpPidBIRLSFN(Config config, LocalPluginContext localContext, Models.Person newPerson)
        {
            SelectedPersonRequest spRequest = new SelectedPersonRequest();
            spRequest.OrganizationName = config.OrgName;
            spRequest.UserId = localContext.WorkflowExecutionContext.InitiatingUserId;
            spRequest.MessageId = System.Guid.NewGuid().ToString();
            spRequest.Debug = false;
            spRequest.LogSoap = config.LogSoap;
            spRequest.LogTiming = config.LogTimer;
            spRequest.noAddPerson = false;
            spRequest.ICN= newPerson.ICN;
            CorrespondingIdsResponse cpResponse = WebApiUtility.SendReceiveVeisRequest<MVI_Search.Plugins.Messages.CorrespondingIdsResponse>(localContext, config, "SelectedPerson", spRequest);


            try
            {

                if (cpResponse.CorrespondingIdList == null || !cpResponse.CorrespondingIdList.Any())
                {
                    return;
                }
                else
                {
                    MVI_Search.Plugins.Messages.CorrespondingIDs correspondingID = cpResponse.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVBA", System.StringComparison.InvariantCultureIgnoreCase) && v.AssigningFacility != null && v.AssigningFacility == "200CORP" && v.IdentifierType != null && v.IdentifierType.Equals("PI", System.StringComparison.InvariantCultureIgnoreCase));
                    if (correspondingID == null)
                    {
                        correspondingID = cpResponse.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVBA", System.StringComparison.InvariantCultureIgnoreCase) && v.IdentifierType != null && v.IdentifierType.Equals("PI", System.StringComparison.InvariantCultureIgnoreCase));

                    }
                    newPerson.ParticipantID = correspondingID != null ? correspondingID.PatientIdentifier : string.Empty;

                    
                    correspondingID = cpResponse.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVBA", System.StringComparison.InvariantCultureIgnoreCase) && v.AssigningFacility != null && v.AssigningFacility == "200BRLS" && v.IdentifierType != null && v.IdentifierType.Equals("PI", System.StringComparison.InvariantCultureIgnoreCase));
                    if (correspondingID == null)
                    {
                        correspondingID = cpResponse.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USVBA", System.StringComparison.InvariantCultureIgnoreCase) && v.IdentifierType != null && v.IdentifierType.Equals("PI", System.StringComparison.InvariantCultureIgnoreCase));

                    }
                    newPerson.FileNumber = correspondingID != null ? correspondingID.PatientIdentifier : string.Empty;
                    
                    correspondingID = cpResponse.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USDOD", System.StringComparison.InvariantCultureIgnoreCase) && v.AssigningFacility != null && v.AssigningFacility == "200DOD" && v.IdentifierType != null && v.IdentifierType.Equals("NI", System.StringComparison.InvariantCultureIgnoreCase));
                    if (correspondingID == null)
                    {
                        correspondingID = cpResponse.CorrespondingIdList.FirstOrDefault(v => v.AssigningAuthority != null && v.AssigningAuthority.Equals("USDOD", System.StringComparison.InvariantCultureIgnoreCase) && v.IdentifierType != null && v.IdentifierType.Equals("NI", System.StringComparison.InvariantCultureIgnoreCase));

                    }
                    newPerson.EDIPI = correspondingID != null ? correspondingID.PatientIdentifier : string.Empty;



                }

            }
            catch (Exception)
            {
            }
            
            
        }

        /// <summary>
        /// Posts one response audit for each returned person. The URL is loaded from the "MVI_Log"
        /// setting only when config.AuditUrl is empty, and then stays cached on config.
        /// </summary>
        private void auditPersonResponse(Config config, LocalPluginContext localContext, MVI_Search.Plugins.Models.Person person)
        {
            if (config.AuditUrl == "")
            {
                config.AuditUrl = getKVPSetting(localContext, "MVI_Log");
            }
            string ICN = person.ICN;
            // ICN is cut to its first 15 characters for the log, so a 17-character ICN loses its
            // last two.
            if (ICN.Length > 15)
                ICN = person.ICN.Substring(0, 15);
            var json = new JavaScriptSerializer().Serialize(new MVILog
            {
                Address = person.FullAddress,
                Attended = person.IsAttended,
                ClassCode = person.ClassCode,
                CreatedOn = DateTime.UtcNow,
                DOB = person.DOBString,
                EDIPI = person.EDIPI,
                First = person.FirstName,
                ICN = ICN,
                Last = person.LastName,
                Middle = person.MiddleName,
                MMN = person.MMN,
                Organization_Name = config.OrgName,
                Phone = person.PrimaryPhone,
                POBC = person.POBC,
                POBS = person.POBS,
                RequestType = person.SearchType,
                Sex = person.Gender,
                Source = person.RecordSource,
                SSN = person.SSN,
                Type = "Response",
                UserName = config.UserName,
                SessionId = new Guid().ToString()
            });
            handleRequest(config.AuditUrl, json, "MVILog");
        }

        /// <summary>
        /// Logs a sensitive-record access attempt. Unlike the other audits, the URL is read from
        /// "MVI_Sensitivity_Log" on every call and never cached, and Access_Time is a string in the
        /// current culture's general format.
        /// </summary>
        private void auditSensitivity(LocalPluginContext localContext, Config config, string crmeFullName, bool accessed)
        {
            var url = getKVPSetting(localContext, "MVI_Sensitivity_Log");
            var json = new JavaScriptSerializer().Serialize(new SensitiveLog
            {
                Access_Time = DateTime.UtcNow.ToString("G"),
                HDR_Response_Code = "",
                Organization_Name = config.OrgName.Trim(),
                Sensitive_Veteran = true,
                Veteran = crmeFullName,
                Who_Accessed = config.UserName,
                Accessed = accessed,
                SessionId = new Guid().ToString()

            });
            handleRequest(url, json, "Sensitivity_Log");
        }

        /// <summary>
        /// Posts the search criteria as a "Request" audit. SetQueryString calls it after storing
        /// the user name on config, so UserName is filled, and before masked SSN and birth date are
        /// cleared.
        /// </summary>
        private void auditRequest(Config config, LocalPluginContext localContext, Messages.PersonSearchRequest request)
        {
            if (config.AuditUrl == "")
            {
                config.AuditUrl = getKVPSetting(localContext, "MVI_Log");
            }

            var json = new JavaScriptSerializer().Serialize(new MVILog
            {
                Address = request.Address,
                Attended = request.IsAttended,
                ClassCode = request.IdentifierClassCode,
                CreatedOn = DateTime.UtcNow,
                DOB = request.BirthDate,
                EDIPI = request.Edipi,
                First = request.FirstName,
                ICN = request.PatientIdentifier,
                Last = request.FamilyName,
                Middle = request.MiddleName,
                MMN = request.MMN,
                Organization_Name = config.OrgName,
                Phone = request.PhoneNumber,
                POBC = request.POBC,
                POBS = request.POBS,
                RequestType = "PersonSearchRequest",
                Sex = request.Gender,
                Source = "",
                SSN = request.SocialSecurityNumber,
                Type = "Request",
                UserName = config.UserName,
                SessionId = new Guid().ToString()
            });
            handleRequest(config.AuditUrl, json, "MVILog");
        }

        /// <summary>
        /// WebClient.UploadString sends the JSON with the default POST method; a failed post throws
        /// to the caller.
        /// </summary>
        private void handleRequest(string url, string json, string logTable)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString(url, json);
            }
        }

        /// <summary>
        /// Null or empty parts become empty text, and the three are joined with single spaces, so
        /// the result always contains both separators.
        /// </summary>
        private string FullNameBuilder(string first, string middle, string last)
        {
            string firstName = string.IsNullOrEmpty(first) ? "" : first;
            string middleName = string.IsNullOrEmpty(middle) ? "" : middle;
            string lastName = string.IsNullOrEmpty(last) ? "" : last;
            return string.Format("{0} {1} {2}", firstName, middleName, lastName);
        }
    }
}
