/*
 * Looks up a contact by the SSN in a JSON request and either returns the single match or creates a
 * new contact, writing the contact id and sensitivity flag back as JSON. The request string is
 * read through JsonHelper, and the organization service from LocalPluginContext runs the query and
 * the create. The response is serialized through JsonHelper and set on the activity output. Any
 * failure, including a missing person or SSN or several matches, surfaces as
 * InvalidPluginExecutionException.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Activities;
using MVI_Search.Plugins.Messages;

namespace MVI_Search.Plugins
{
    /// <summary>
    /// Finds contact based on given search criteria. If contact does not exist 
    /// creates a new contact.
    /// </summary>
    public class FindCreateContactAction : BaseAction
    {
        protected override void Execute(CodeActivityContext context)
        {
            try
            {
                Response.Set(context, "");

                using (var localPlugin = new LocalPluginContext(context))
                {
                    var requestObject = JsonHelper.Deserialize<ContactFindCreateRequest>(Request.Get<string>(context));

                    if (requestObject.Person == null)
                    {
                        throw new ArgumentNullException("Person Not Specified in Request");
                    }

                    if (!string.IsNullOrEmpty(requestObject.Person.SSN))
                    {
                        var contactQuery = new QueryByAttribute
                        {
                            ColumnSet = new ColumnSet("contactid", "governmentid", "ftp_sensitiveveteran"),
                            EntityName = "contact"
                        };
                        contactQuery.AddAttributeValue("governmentid", requestObject.Person.SSN);

                        // The number of exact governmentid matches picks the branch: zero creates
                        // a contact, one returns it, and more than one throws.
                        var contactResult = localPlugin.OrganizationService.RetrieveMultiple(contactQuery);

                        // If no contact then create
                        if (contactResult.Entities.Count == 0)
                        {
                            var paramContact = new Entity("contact");

                            paramContact["firstname"] = requestObject.Person.FirstName;
                            paramContact["lastname"] = requestObject.Person.LastName;
                            paramContact["governmentid"] = requestObject.Person.SSN;

                            int level;
                            // The flag is true only for a level that parses and is above zero. "2"
                            // gives true, while "0", "abc", null or empty give false, and the
                            // empty check short-circuits before TryParse runs.
                            paramContact["ftp_sensitiveveteran"] = (
                                !string.IsNullOrEmpty(requestObject.Person.VeteranSensitivityLevel) && 
                                int.TryParse(requestObject.Person.VeteranSensitivityLevel, out level) && 
                                level > 0
                            );

                            // Create returns the new record's id, and storing it on the entity
                            // lets the response below read it back.
                            paramContact.Id = localPlugin.OrganizationService.Create(paramContact);

                            var responseObject = new ContactFindCreateResponse
                            {
                                Id = paramContact.Id,
                                IsSensitive = paramContact.GetAttributeValue<bool>("ftp_sensitiveveteran")
                            };

                            Response.Set(localPlugin.ActivityContext, JsonHelper.Serialize(responseObject));
                        }
                        // If contact exists
                        else if (contactResult.Entities.Count == 1)
                        {
                            var responseObject = new ContactFindCreateResponse
                            {
                                Id = contactResult.Entities[0].Id,
                                IsSensitive = contactResult.Entities[0].Contains("ftp_sensitiveveteran") ? contactResult.Entities[0].GetAttributeValue<bool>("ftp_sensitiveveteran") : false
                            };

                            Response.Set(localPlugin.ActivityContext, JsonHelper.Serialize(responseObject));
                        }
                        else
                        {
                            throw new Exception("Nultiple contacts found for the same SSN");
                        }
                    }
                    else
                    {
                        throw new ArgumentNullException("SSN");
                    }
                }
            }
            catch (Exception exception)
            {
                // Every exception from the try block, including the argument checks and JSON read
                // errors, is rethrown as this platform exception type with a message built by
                // WebApiUtility.
                throw new InvalidPluginExecutionException(WebApiUtility.BuildExceptionMessage(exception));
            }
        }
    }
}
