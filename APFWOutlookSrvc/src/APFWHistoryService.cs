/*
 * Exposes a session-enabled SOAP web service for logging e-mail, task and note histories against
 * contacts and for browsing contacts, companies and groups. Most calls receive an encrypted,
 * pipe-separated connection string that GetDatabaseInfoFromEncryptedString turns into host,
 * database, user name and password. ProcessOutlookHistory uses its own ActFramework instance: it
 * reads options and credentials from encrypted XML, saves the decrypted SOAP attachment to a temp
 * file, resolves recipients to contacts (matching or creating them) and creates one history
 * record, then logs off and deletes the file. The lookup methods instead share one ActFramework
 * kept in per-session state and log on again only when the requested database differs from the
 * session's. They also cache lookup, company and group lists in the session so that paged calls
 * can reuse them. Most methods report failures as strings, through the return value or a ref
 * parameter, rather than letting exceptions reach the caller.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Collections.Generic;

using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Dime;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Companies;
using Act.Framework.Lookups;
using Act.Framework.Histories;
using Act.Framework.MetaData;
using Act.Shared.Collections;
using Act.Framework.SupplementalFiles;

using Act.Outlook.Service;
using Act.Outlook.Service.Desktop;
using Act.Outlook.Service.Interfaces;
using Act.Outlook.Service.Shared;
using Act.Outlook.Service.Web;
using APFWOutlookSrvc;
using EmailHistoryInfo = Act.Outlook.Service.Shared.EmailHistoryInfo;
using DatabaseInfo = Act.Outlook.Service.Desktop.DatabaseInfo;

/// <summary>
/// Every method that reads the CustomSessionManager or ActFramework properties depends on
/// EnableSession being true on its WebMethod, because those properties key their state on the
/// ASP.NET session ID. CheckVersion, GetInstalledVersion and GetSiteDatabases do not enable
/// sessions and touch no session state.
/// </summary>
[WebService(Namespace = "http://crm-vendor.example/webservices/"), WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class APFWHistoryService : System.Web.Services.WebService
{
   #region Constructor
   public APFWHistoryService()
   {
   }
   #endregion

   #region Constants
   /// <summary>
   /// These "TABLE.COLUMN" names are used both to fetch contact field descriptors (for reading and
   /// setting values and for sort criteria) and to fetch lookup criteria columns. Each must
   /// therefore exist under the same name in both APIs.
   /// </summary>
   private const string BUSINESS_EMAIL_STRING = "TBL_CONTACT.BUSINESS_EMAIL";
   private const string LASTNAME = "TBL_CONTACT.LASTNAME";
   private const string FIRSTNAME = "TBL_CONTACT.FIRSTNAME";
   private const string COMPANYNAME = "TBL_CONTACT.COMPANYNAME";
   #endregion

   #region Enums
   /// <summary>
   /// Where did this History come from
   /// </summary>
   public enum HistoryContactOption
   {
      /// <summary>
      /// History was log on a sent email
      /// </summary>
      From,
      /// <summary>
      /// History was log on a sent email with a cc
      /// </summary>
      FromCC,
      /// <summary>
      /// History was log on a sent email with a to and cc
      /// </summary>
      FromTOCC
   }

   /// <summary>
   /// Error codes mostly named after the exception types the framework can raise during log-on.
   /// Nothing in this class returns them; the methods here report errors as message strings built
   /// by GetMessageForException.
   /// </summary>
   public enum HistoryServiceError
   {
      success,
      missingParameter,
      decryptionError,
      FrameworkVersionMismatchException,
      SchemaVersionMismatchException,
      InactiveUserException,
      CumulativeUserCountException,
      TrialToLicensedDatabaseConversionException,
      PendingLockDatabaseException,
      PermissionDeniedException,
      LockedDatabaseException,
      InvalidLogonException,
      SQLMissingLoginException,
      MissingDatabaseException,
      MissingMasterDatabaseException,
      SuspiciousMasterUserException,
      DatabaseAccessException,
      MaximumActiveUsersException,
      FileNotFoundException,
      NotLoggedOnException,
      Unknown
   }

   /// <summary>
   /// Result of CheckVersion. Outside debug mode only Valid and InvalidUpdateRequired are produced;
   /// ValidUpdateExists comes back only when the debug app setting forces it.
   /// </summary>
   public enum VersionCheckResult
   {
      Valid,
      ValidUpdateExists,
      InvalidUpdateRequired
   }
   #endregion

   #region Web Methods

   #region History Methods

   /// <summary>
   /// Logs a history based on email items for the given records.  Can pass null for
   /// AccessLevel if access is not being sent.
   /// </summary>
   /// <param name="attachHistoryXML">Encrypted History XML string</param>
   /// <param name="messageSentDateTime">Message sent date - set to empty string if not being sent.</param>
   /// <param name="subject">Email Subject - set to empty string if not being sent.</param>
   /// <param name="body">Body - set to empty string if not being sent.</param>
   /// <param name="info"></param>
   /// <param name="from"></param>
   /// <param name="to"></param>
   /// <param name="cc"></param>
   /// <returns></returns>
   [WebMethod(EnableSession = true)]
   public string ProcessOutlookHistory(string attachHistoryXML, string messageAddresses, DateTime messageSentDateTime, string subject, string body, string info, OutlookRecipient[] from, OutlookRecipient[] to, OutlookRecipient[] cc)
   {
      // Holds the eventual result: the new history's ID on success, otherwise an error text. The
      // client tells the two apart only by their content.
      string idString = "";
      if (attachHistoryXML != null && attachHistoryXML.Length > 0)
      {
         try
         {
            // The same Security instance later decrypts the address list, subject and body. All
            // four inputs are therefore expected to be encrypted the same way.
            Security security = new Security();
            string attachHistoryDecrpt = security.Decrypt(attachHistoryXML);

            if(attachHistoryDecrpt != null && attachHistoryDecrpt.Length > 0)
            {
               string host = String.Empty;
               string database = String.Empty;
               string username = String.Empty;
               string password = String.Empty;
               IDatabaseInfo openOnFailInfo = null;

               // The optional info string supplies fallback credentials. OpenDatabase uses them
               // only when the credentials embedded in the history XML are rejected with
               // InvalidLogonException.
               if (info != null && info.Length > 0)
               {
                  openOnFailInfo = GetDatabaseInfoFromEncryptedString(info);
               }

               HistoryType historyType;
               History emailHistory = null;

               string emailSubject = String.Empty;
               string emailBody = String.Empty;
               DateTime messageSentDate = messageSentDateTime;

               try
               {
                  // Fills host, database, username and password from the XML's database/data
                  // entries. Any entry that is missing keeps the empty string set above.
                  EmailHistoryInfo historyInfo = ReadHistoryXml(attachHistoryDecrpt, ref host, ref database, ref username, ref password);
                  try
                  {
                     // A fresh GUID name in the temp folder keeps concurrent requests from
                     // overwriting each other's message file. The path is assigned to historyInfo
                     // even when no attachment arrives, so the file may not exist later.
                     string tempAttachmentFilename = Guid.NewGuid().ToString() + ".msg";
                     tempAttachmentFilename = Path.Combine(Path.GetTempPath(), tempAttachmentFilename);

                     // Only the last DIME attachment in the request is saved; any earlier ones are
                     // ignored. When the request has none, no file is written, and the Attachment
                     // format option then fails at the existence check below.
                     SoapContext requestContext = RequestSoapContext.Current;
                     int attachments = requestContext.Attachments.Count;
                     if (attachments > 0)
                     {
                        SaveAttachment((DimeAttachment)requestContext.Attachments[attachments - 1], tempAttachmentFilename);
                     }

                     historyInfo.MessageFileLocation = tempAttachmentFilename;
                     ActFramework framework = new ActFramework();

                     try
                     {
                        // Must run before the permission check, because ContactPermission is only
                        // meaningful once logged on. OpenDatabase may still return without a
                        // session, which the IsLoggedOn test catches.
                        OpenDatabase(framework, username, password, host, database, openOnFailInfo);

                        if (!framework.IsLoggedOn)
                           throw new NotLoggedOnException();

                        // ContactPermission is a flag set, so the bitwise test is zero only when
                        // the CreateHistory bit is missing. Without it the request fails with
                        // PermissionDeniedException before any contact is matched or created.
                        if ((framework.Contacts.ContactPermission & ContactPermission.CreateHistory) == 0)
                           throw new PermissionDeniedException();

                        string[] emailAddresses = null;
                        if (messageAddresses != null && messageAddresses.Length > 0)
                        {
                           string decryptedMessageAddress = security.Decrypt(messageAddresses);
                           emailAddresses = decryptedMessageAddress.Split(new char[] { '|' });
                        }

                        if (subject != null && subject.Length > 0)
                        {
                           subject = security.Decrypt(subject);
                        }

                        if (body != null && body.Length > 0)
                        {
                           body = security.Decrypt(body);
                        }

                        ContactList recipients;
                        // Quick-attach modes and task histories resolve contacts from the From, To
                        // and Cc recipient arrays, possibly creating missing ones. Otherwise the
                        // contacts come from the decrypted address list plus the contact IDs
                        // listed in the XML.
                        if (historyInfo.QuickAttachContactType != QuickAttachContactType.None || historyInfo.HistoryType == OutlookHistoryType.Task)
                        {
                           // info, the encrypted connection string, is passed down so that
                           // contacts created for unmatched recipients go through the
                           // CreateContact web method against the same database.
                           recipients = GetMatchedContacts(framework, historyInfo, from, cc, to, historyInfo.QuickAttachContactType, historyInfo.CreateMissingContacts, info);
                        }
                        else
                        {
                           recipients = CreateContactList(framework, historyInfo, emailAddresses);
                        }

                        // Both resolution paths return null when nothing matched. An empty list is
                        // treated the same way, so no history is ever created without at least one
                        // contact.
                        if (recipients == null || recipients.Count.Equals(0))
                           throw new NoContactsFoundException(String.Format(Localization.GetText("ContactNotFoundException")));

                        // Email and Task map to their system history types; every other
                        // OutlookHistoryType value is recorded as a Note.
                        if (historyInfo.HistoryType == OutlookHistoryType.Email)
                        {
                           historyType = new HistoryType(SystemHistoryType.Email);
                        }
                        else if (historyInfo.HistoryType == OutlookHistoryType.Task)
                        {
                           historyType = new HistoryType(SystemHistoryType.Task);
                        }
                        else
                        {
                           historyType = new HistoryType(SystemHistoryType.Note);
                        }

                        // The decrypted subject is wrapped in a localized format string. The
                        // placeholder's position therefore comes from the localization resources,
                        // not from this code.
                        emailSubject = String.Format(Localization.GetText("HistorySubjectFormatString"), subject);
                        Act.Framework.SupplementalFiles.Attachment attachment = null;
                        // The two format options are exclusive. Attachment links the saved message
                        // file and leaves the body empty; Body copies the decrypted body text and
                        // attaches nothing; any other option records only the subject.
                        if (historyInfo.HistoryFormatOptions.Equals(HistoryFormatOptions.Attachment))
                        {
                           FileInfo fileInfo = new FileInfo(historyInfo.MessageFileLocation);
                           if (fileInfo.Exists.Equals(false))
                           {
                              throw new FileNotFoundException(historyInfo.MessageFileLocation);
                           }
                           // The temp file's full path and its GUID-based name are handed to the
                           // supplemental file manager. The framework must copy the file, because
                           // the finally block below deletes it.
                           attachment = framework.SupplementalFileManager.CreateAttachment(AttachmentMate.Outlook, fileInfo.FullName, fileInfo.Name, false);
                        }
                        else if(historyInfo.HistoryFormatOptions.Equals(HistoryFormatOptions.Body))
                        {
                           emailBody = body;
                        }

                        // The sent date is used as both the start and the end time. The history is
                        // created against every resolved contact at once, with Guid.Empty passed
                        // in the second argument.
                        emailHistory = framework.Histories.CreateHistory(recipients, Guid.Empty, historyType, historyInfo.HistoryPrivateOption, messageSentDate, messageSentDate, emailSubject, emailBody, attachment);
                        idString = emailHistory.ID.ToString();
                     }
                     catch (Exception frameworkEx)
                     {
                        // In debug mode the full exception text is returned so the client can show
                        // it; outside debug only the exception's type name is returned. The chain
                        // falls back to Message, then StackTrace, then the type name plus a tag
                        // naming this catch whenever the previous text is empty.
                        if (IsDebug.Equals(true))
                        {
                           idString = frameworkEx.ToString();
                           if (idString.Length == 0)
                           {
                              idString = frameworkEx.Message;
                              if (idString.Length == 0)
                                 idString = frameworkEx.StackTrace;
                           }
                           if (idString.Length == 0)
                              idString = frameworkEx.GetType().ToString() + "::frameworkEx";
                        }
                        else
                           idString = frameworkEx.GetType().ToString();
                     }
                     finally
                     {
                        // Runs after success or failure, so the per-request framework is always
                        // logged off and the decrypted message file never stays in the temp
                        // folder. Deleting the file here is also why the history must not depend
                        // on it afterwards.
                        if (framework.IsLoggedOn)
                        {
                           framework.LogOff();
                        }
                        if (File.Exists(tempAttachmentFilename))
                        {
                           File.Delete(tempAttachmentFilename);
                        }
                     }
                  }
                  catch (Exception attachEx)
                  {
                     // This catch sees only failures that escape the inner block: saving the
                     // attachment, building the temp path or creating the framework. Framework
                     // errors were already turned into idString above.
                     if (IsDebug.Equals(true))
                     {
                        idString = attachEx.ToString();
                        if (idString.Length == 0)
                        {
                           idString = attachEx.Message;
                           if (idString.Length == 0)
                              idString = attachEx.StackTrace;
                        }
                        if (idString.Length == 0)
                           idString = attachEx.GetType().ToString() + "::attachEx";
                     }
                     else
                        idString = APFWOutlookSrvc.Strings.AttachmentError;
                  }
               }
               catch (Exception readEx)
               {
                  // Reached mainly when ReadHistoryXml throws. Its wrapper exception carries the
                  // localized ErrorReadingXml text, which becomes the reply outside debug mode.
                  if (IsDebug.Equals(true))
                  {
                     idString = readEx.ToString();
                     if (idString.Length == 0)
                     {
                        idString = readEx.Message;
                        if (idString.Length == 0)
                           idString = readEx.StackTrace;
                     }
                     if (idString.Length == 0)
                        idString = readEx.GetType().ToString() + "::ReadEx";
                  }
                  else
                     idString = readEx.Message;
               }
            }
            else
            {
               // A decryption that yields an empty string is reported the same way as one that
               // throws.
               idString = APFWOutlookSrvc.Strings.UnableToDecryptHistory;
            }
         }
         catch (Exception)
         {
            idString = APFWOutlookSrvc.Strings.UnableToDecryptHistory;
         }
      }
      else
      {
         idString = APFWOutlookSrvc.Strings.MissingHistoryInfo;
      }

      return idString;
   }


   #endregion


   #region Lookup/Contact Methods

   /// <summary>
   /// Forces a logoff and clears the session.
   /// </summary>
   [WebMethod(EnableSession = true)]
   public void LogOff()
   {
      // Clears this session's stored values, which can include the shared framework, the current
      // database and the cached lookups. The next call in the session then logs on again and
      // rebuilds its lists.
      CustomSessionManager.ClearSessionValues();
   }

   /// <summary>
   /// Gets All contacts in the current database 
   /// </summary>
   /// <param name="error"></param>
   /// <returns></returns>
   [WebMethod(EnableSession = true)]
   public OutlookContact[] GetAddressBookContacts(ref string error, string info)
   {
      // Uses a private ActFramework rather than the session one. It logs off in finally, so this
      // call leaves no log-on behind and does not touch the session caches.
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);
      ActFramework ActFramework = new ActFramework();
      try
      {
         ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);
         if (ActFramework.IsLoggedOn)
         {
            ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);
            // With a null search string and mustContainEmailAddress set, LookupOnAllContacts
            // returns every contact whose business e-mail field has data, sorted by last name in
            // descending order.
            ContactList lookupresults = LookupOnAllContacts(ActFramework, null, ColumnLookupSortType.Contact, true, ListSortDirection.Descending, ColumnLookupSortType.Contact);

            List<OutlookContact> returnResults = new List<OutlookContact>();

            for (int i = 0; i < lookupresults.Count; i++)
            {
               returnResults.Add(new OutlookContact(lookupresults[i], bEmailField));
            }
            return returnResults.ToArray();
         }
      }
      catch (Exception ex)
      {
         // Returns null both on failure, with error set, and when LogOn returns without a session;
         // error stays unchanged in the second case.
         error = GetMessageForException(ex);
      }
      finally
      {
         if (ActFramework.IsLoggedOn.Equals(true))
         {
            ActFramework.LogOff();
         }
      }
      return null;
   }


   /// <summary>
   /// Gets the All contacts field by skipping the first "startPostition -1" number of contacts and gives you the remaining records as specified in batchSize.
   /// </summary>
   /// <param name="request"></param>
   /// <param name="info"></param>
   /// <returns></returns>
   [WebMethod(EnableSession = true)]
   public string GetContacts(ref ContactsRequest request, string info)
   {
      // Stays null on plain success. It becomes a count when selected contacts were prepended, or
      // an error message when an exception is caught, so callers must check the content.
      string returnmessage = null;
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

      bool logOnNeeded = true;
      // Log-on reuse rule: when the decrypted connection equals the one stored for this session,
      // the existing log-on is kept. Otherwise the new connection is stored and logOnNeeded forces
      // a fresh log-on below. The same block appears in each session-based method.
      IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
      if (sessionLoginInfo != null)
      {
         if (databaseInfo.Equals(sessionLoginInfo))
            logOnNeeded = false;
         else
            CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      else
      {
         CustomSessionManager.CurrentDatabase = databaseInfo;
      }

      try
      {
         // The session framework is logged off before logging on again because it may still be
         // connected to a different database. This method leaves it logged on afterwards so later
         // paged calls can reuse it.
         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            // Browse-role users are logged off and rejected. A failure while logging off is only
            // traced, so the PermissionDeniedException is still thrown and becomes the returned
            // message.
            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);

         ContactList lookupResults = null;
         string strSearchString = Session["SearchString"] as string;
         ColumnLookupSortType savedlookuptype = ColumnLookupSortType.Contact;
         if (Session["SavedLookupType"] != null)
         {
            savedlookuptype = (ColumnLookupSortType)Session["SavedLookupType"];
         }

         // The cached lookup is dropped when the lookup column or search text changed. It is also
         // dropped when a company or group call last filled the cache, which is recorded in
         // SavedLookupGuid, because that cache holds a different contact set.
         if (!savedlookuptype.Equals(request.LookupType) || strSearchString != request.SearchString || Session["SavedLookupGuid"] != null)
         {
            CustomSessionManager.CurrentLookup = null;
         }
         // The current request parameters are stored after the comparison. The next call compares
         // against them, and SavedLookupGuid is cleared to mark the cache as a plain contact
         // lookup.
         Session["SavedLookupType"] = request.LookupType;
         Session["SearchString"] = request.SearchString;
         Session["SavedLookupGuid"] = null;

         bool sortChanged = false;
         // Sort settings are compared only when a previous value exists. The first call in a
         // session never counts as a sort change; its cache, if any, was already handled above.
         if (Session["SortColumn"] != null)
         {
            if (!request.SortColumn.Equals((ColumnLookupSortType)Session["SortColumn"]))
            {
               sortChanged = true;
            }
         }
         if (Session["SortOrder"] != null)
         {
            if (!request.SortOrder.Equals((ListSortDirection)Session["SortOrder"]))
            {
               sortChanged = true;
            }
         }
         if (sortChanged.Equals(true))
         {
            CustomSessionManager.CurrentLookup = null;
         }
         Session["SortColumn"] = request.SortColumn;
         Session["SortOrder"] = request.SortOrder;

         // A reused cache keeps its original sort and search, which is why every parameter change
         // above has to clear it first.
         if (CustomSessionManager.CurrentLookup != null)
         {
            lookupResults = CustomSessionManager.CurrentLookup;
         }
         else
         {
            lookupResults = LookupOnAllContacts(ActFramework ,request.SearchString, request.LookupType, false, request.SortOrder, request.SortColumn);
            CustomSessionManager.CurrentLookup = lookupResults;
         }

         // TotalContacts always reports the full lookup size, whatever the page size, so the
         // client can compute the number of pages.
         request.TotalContacts = lookupResults.Count;

         // A BatchSize of -1 means "everything": it is replaced by the total, so the loop returns
         // all contacts from the start position to the end.
         if (request.BatchSize.Equals(-1) && lookupResults != null)
         {
            request.BatchSize = lookupResults.Count;
         }

         List<OutlookContact> returnResults = new List<OutlookContact>(request.BatchSize);

         // StartPostition is 1-based. With StartPostition 11 and BatchSize 10 the loop reads
         // indexes 10 to 19 and stops at 20. With only 15 results it returns indexes 10 to 14. A
         // start beyond the count returns an empty page.
         for (int i = request.StartPostition - 1; i < lookupResults.Count; i++)
         {
            if (i >= request.BatchSize + request.StartPostition - 1)
               break;
            returnResults.Add(new OutlookContact(lookupResults[i], bEmailField));
         }

         // Contacts already selected on the client are looked up again by e-mail or name and
         // placed at the front of the page. Inserting each at index 0 reverses their lookup order.
         if (request.Contacts != null && request.Contacts.Length > 0)
         {
            ContactList tempResults = LookupSelectedContacts(ActFramework, request.Contacts);
            if (tempResults != null && tempResults.Count > 0)
            {
               int count = 0;
               foreach (Contact contact in tempResults)
               {
                  returnResults.Insert(0, new OutlookContact(contact, bEmailField));
                  count++;
               }

               // Tells the client how many leading entries of request.Contacts are the re-found
               // selected contacts rather than page items.
               returnmessage = count.ToString();
            }
         }

         // Overwrites the request's incoming selection with the page. The selection sent by the
         // client is not echoed back except through the re-found contacts at the front.
         request.Contacts = returnResults.ToArray();
      }
      catch (Exception ex)
      {
         returnmessage = GetMessageForException(ex);
      }

      return returnmessage;
   }


   /// <summary>
   /// Pages through the contacts of one company using the same session log-on and cache rules as
   /// GetContacts. Here SavedLookupGuid records the company ID, so a different company invalidates
   /// the cached list.
   /// </summary>
   [WebMethod(EnableSession = true)]
   public string GetContactsFromCompany(ref ContactsRequest request, string info, string companyGuid)
   {
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

      bool logOnNeeded = true;
      IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
      if (sessionLoginInfo != null)
      {
         if (databaseInfo.Equals(sessionLoginInfo))
            logOnNeeded = false;
         else
            CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      else
      {
         CustomSessionManager.CurrentDatabase = databaseInfo;
      }

      try
      {
         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);

         ContactList lookupResults = null;
         string strSearchString = Session["SearchString"] as string;
         ColumnLookupSortType savedlookuptype = ColumnLookupSortType.Contact;
         if (Session["SavedLookupType"] != null)
         {
            savedlookuptype = (ColumnLookupSortType)Session["SavedLookupType"];
         }

         // The "as string" comparison treats a stored group ID and this company ID alike.
         // Switching between a group and a company with different IDs clears the cache, while
         // asking for the same ID again keeps it.
         if (!savedlookuptype.Equals(request.LookupType) || strSearchString != request.SearchString || Session["SavedLookupGuid"] as string != companyGuid)
         {
            CustomSessionManager.CurrentLookup = null;
         }
         Session["SavedLookupType"] = request.LookupType;
         Session["SearchString"] = request.SearchString;
         Session["SavedLookupGuid"] = companyGuid;

         bool sortChanged = false;
         if (Session["SortColumn"] != null)
         {
            if (!request.SortColumn.Equals((ColumnLookupSortType)Session["SortColumn"]))
            {
               sortChanged = true;
            }
         }
         if (Session["SortOrder"] != null)
         {
            if (!request.SortOrder.Equals((ListSortDirection)Session["SortOrder"]))
            {
               sortChanged = true;
            }
         }
         if (sortChanged.Equals(true))
         {
            CustomSessionManager.CurrentLookup = null;
         }
         Session["SortColumn"] = request.SortColumn;
         Session["SortOrder"] = request.SortOrder;

         if (CustomSessionManager.CurrentLookup != null)
         {
            lookupResults = CustomSessionManager.CurrentLookup;
         }
         else
         {
            // new Guid throws FormatException on a malformed ID, and the caught exception is
            // turned into the returned message.
            Guid id = new Guid(companyGuid);
            // GetCompanyFromGuid first checks the company list cached by GetCompanies and only
            // then queries by ID. When neither finds the company it returns null, and the
            // GetContacts call on it then throws into the catch below.
            Company foundCompany = GetCompanyFromGuid(ActFramework, id) as Company;
            lookupResults = foundCompany.GetContacts(null);
            CustomSessionManager.CurrentLookup = lookupResults;
         }

         request.TotalContacts = lookupResults.Count;

         if (request.BatchSize.Equals(-1) && lookupResults != null)
         {
            request.BatchSize = lookupResults.Count;
         }

         List<OutlookContact> returnResults = new List<OutlookContact>(request.BatchSize);

         for (int i = request.StartPostition - 1; i < lookupResults.Count; i++)
         {
            if (i >= request.BatchSize + request.StartPostition - 1)
               break;
            returnResults.Add(new OutlookContact(lookupResults[i], bEmailField));
         }

         request.Contacts = returnResults.ToArray();
      }
      catch (Exception ex)
      {
         return GetMessageForException(ex);
      }

      return null;
   }

   /// <summary>
   /// Group counterpart of GetContactsFromCompany. The cached contact list and SavedLookupGuid are
   /// shared with the company and plain contact lookups, so whichever call ran last owns the cache.
   /// </summary>
   [WebMethod(EnableSession = true)]
   public string GetContactsFromGroup(ref ContactsRequest request, string info, string groupGuid)
   {
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

      bool logOnNeeded = true;
      IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
      if (sessionLoginInfo != null)
      {
         if (databaseInfo.Equals(sessionLoginInfo))
            logOnNeeded = false;
         else
            CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      else
      {
         CustomSessionManager.CurrentDatabase = databaseInfo;
      }

      try
      {
         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);

         ContactList lookupResults = null;
         string strSearchString = Session["SearchString"] as string;
         ColumnLookupSortType savedlookuptype = ColumnLookupSortType.Contact;
         if (Session["SavedLookupType"] != null)
         {
            savedlookuptype = (ColumnLookupSortType)Session["SavedLookupType"];
         }

         if (!savedlookuptype.Equals(request.LookupType) || strSearchString != request.SearchString || Session["SavedLookupGuid"] as string != groupGuid)
         {
            CustomSessionManager.CurrentLookup = null;
         }
         Session["SavedLookupType"] = request.LookupType;
         Session["SearchString"] = request.SearchString;
         Session["SavedLookupGuid"] = groupGuid;

         bool sortChanged = false;
         if (Session["SortColumn"] != null)
         {
            if (!request.SortColumn.Equals((ColumnLookupSortType)Session["SortColumn"]))
            {
               sortChanged = true;
            }
         }
         if (Session["SortOrder"] != null)
         {
            if (!request.SortOrder.Equals((ListSortDirection)Session["SortOrder"]))
            {
               sortChanged = true;
            }
         }
         if (sortChanged.Equals(true))
         {
            CustomSessionManager.CurrentLookup = null;
         }
         Session["SortColumn"] = request.SortColumn;
         Session["SortOrder"] = request.SortOrder;

         if (CustomSessionManager.CurrentLookup != null)
         {
            lookupResults = CustomSessionManager.CurrentLookup;
         }
         else
         {
            Guid id = new Guid(groupGuid);
            // Resolves through the group list cached by GetGroups when present, otherwise through
            // GetGroupsByID. A missing group yields null, and the GetContacts call on it then
            // fails into the catch.
            Group foundGroup = GetGroupFromGuid(ActFramework, id) as Group;
            lookupResults = foundGroup.GetContacts(null);
            CustomSessionManager.CurrentLookup = lookupResults;
         }

         request.TotalContacts = lookupResults.Count;

         if (request.BatchSize.Equals(-1) && lookupResults != null)
         {
            request.BatchSize = lookupResults.Count;
         }

         List<OutlookContact> returnResults = new List<OutlookContact>(request.BatchSize);

         for (int i = request.StartPostition - 1; i < lookupResults.Count; i++)
         {
            if (i >= request.BatchSize + request.StartPostition - 1)
               break;
            returnResults.Add(new OutlookContact(lookupResults[i], bEmailField));
         }

         request.Contacts = returnResults.ToArray();
      }
      catch (Exception ex)
      {
         return GetMessageForException(ex);
      }

      return null;
   }


   /// <summary>
   /// Returns every top-level company in one reply, without paging; request.Total and
   /// request.Companies are filled in place.
   /// </summary>
   [WebMethod(EnableSession = true)]
   public string GetCompanies(ref CompanyRequest request, string info)
   {
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

      bool logOnNeeded = true;
      IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
      if (sessionLoginInfo != null)
      {
         if (databaseInfo.Equals(sessionLoginInfo))
            logOnNeeded = false;
         else
            CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      else
      {
         CustomSessionManager.CurrentDatabase = databaseInfo;
      }

      try
      {
         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         CompanyList lookupResults = null;
         // Once stored in CompanyInfo, the company list is reused for the rest of the session
         // while it stays set. Companies added after the first call therefore do not appear until
         // the session's values are cleared.
         if (CustomSessionManager.CompanyInfo.CompanyList != null)
         {
            lookupResults = CustomSessionManager.CompanyInfo.CompanyList;
         }
         else
         {
            // GetFilterCriteria limits the list to companies with no parent company.
            lookupResults = ActFramework.Companies.GetCompanies(null, GetFilterCriteria());
            CustomSessionManager.CompanyInfo.CompanyList = lookupResults;
         }

         request.Total = lookupResults.Count;

         List<OutlookCompany> returnResults = new List<OutlookCompany>(request.Total);

         for (int i = 0; i < lookupResults.Count; i++)
         {
            returnResults.Add(new OutlookCompany(lookupResults[i]));
         }

         request.Companies = returnResults.ToArray();
      }
      catch (Exception ex)
      {
         return GetMessageForException(ex);
      }

      return null;
   }

   /// <summary>
   /// Same pattern as GetCompanies, for all groups: a cached GroupList is reused when present,
   /// otherwise every group is loaded and stored in the session.
   /// </summary>
   [WebMethod(EnableSession = true)]
   public string GetGroups(ref GroupRequest request, string info)
   {
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

      bool logOnNeeded = true;
      IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
      if (sessionLoginInfo != null)
      {
         if (databaseInfo.Equals(sessionLoginInfo))
            logOnNeeded = false;
         else
            CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      else
      {
         CustomSessionManager.CurrentDatabase = databaseInfo;
      }

      try
      {
         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         GroupList lookupResults = null;
         if (CustomSessionManager.GroupInfo.GroupList != null)
         {
            lookupResults = CustomSessionManager.GroupInfo.GroupList;
         }
         else
         {
            lookupResults = ActFramework.Groups.GetGroups(null);
            CustomSessionManager.GroupInfo.GroupList = lookupResults;
         }

         request.Total = lookupResults.Count;

         List<OutlookGroup> returnResults = new List<OutlookGroup>(request.Total);

         for (int i = 0; i < lookupResults.Count; i++)
         {
            returnResults.Add(new OutlookGroup(lookupResults[i]));
         }

         request.Groups = returnResults.ToArray();
      }
      catch (Exception ex)
      {
         return GetMessageForException(ex);
      }

      return null;
   }

   /// <summary>
   /// Creates a new Contact
   /// </summary>
   /// <param name="request"></param>
   /// <param name="info"></param>
   /// <returns></returns>
   [WebMethod(EnableSession = true)]
   public Guid CreateContact(ref CreateContactRequest request, string info)
   {
      // Creates a contact through the session framework. The finally block logs that framework
      // off, so a later session call has to log on again. The private MatchContact path also
      // reaches this method through CreateContact(IRecipientInfo, string).
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

      bool logOnNeeded = true;
      IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
      if (sessionLoginInfo != null)
      {
         if (databaseInfo.Equals(sessionLoginInfo))
            logOnNeeded = false;
         else
            CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      else
      {
         CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      try
      {
         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         ContactManager manager = ActFramework.Contacts;
         Contact contact = manager.CreateContact();

         // Reads the user's default access preference for new contacts, with Public as the
         // fallback value.
         string accessSetting = ActFramework.Preferences.UserPreferences.GetStringValue("Startup/Contact/NewContact/Access", APFWOutlookSrvc.Strings.Public);
         contact.AccessType = (accessSetting.Equals(APFWOutlookSrvc.Strings.Private)) ? Act.Framework.MutableEntities.AccessType.Private : Act.Framework.MutableEntities.AccessType.Public;
         contact.FullName = request.FullName;
         // Each field is set only when the request value is not null, and a failure on any single
         // field is silently skipped, so one bad field does not block the contact.
         SetContactFieldDescriptor(contact, BUSINESS_EMAIL_STRING, request.bEmail);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_CITY", request.bCity);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_PHONE", request.bPhone);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_SUFFIX", request.bPhoneExt);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.JOBTITLE", request.bJobTitle);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_POSTALCODE", request.bZip);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_STATE", request.bState);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_LINE1", request.bLine1);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_LINE2", request.bLine2);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_LINE3", request.bLine3);
         SetContactFieldDescriptor(contact, COMPANYNAME, request.bCompany);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.MOBILE_PHONE", request.bMobile);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.FAX_PHONE", request.bFax);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.CONTACTWEBADDRESS", request.bWeb);
         SetContactFieldDescriptor(contact, "TBL_CONTACT.BUSINESS_COUNTRYNAME", request.bCountry);
         // Replaces the access type taken from the preference, so the request's Private flag
         // decides the final access type.
         contact.AccessType = (request.Private) ? Act.Framework.MutableEntities.AccessType.Private : Act.Framework.MutableEntities.AccessType.Public;

         int dupCount = 0;
         ContactList matchedContacts = null;
         // Duplicate checking follows the user preference, which defaults to enabled. When
         // duplicates exist, nothing is saved.
         bool checkDupes = ActFramework.Preferences.UserPreferences.GetBoolValue("GENERAL/DUPLICATECHECKING/ENABLE", true, true);
         if (checkDupes)
         {
            matchedContacts = ActFramework.Contacts.GetDuplicateContacts(contact, true);
            dupCount = matchedContacts.Count;
            if (dupCount > 0)
            {
               ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);
               List<OutlookContact> returnContacts = new List<OutlookContact>(dupCount);
               for (int i = 0; i < dupCount; i++)
               {
                  returnContacts.Add(new OutlookContact(matchedContacts[i], bEmailField));
               }
               // With duplicates found, the client receives the matches and Guid.Empty in both
               // request.ID and the return value. A caller can tell this apart from a failure only
               // by the non-null DupeContacts.
               request.DupeContacts = returnContacts.ToArray();
               request.ID = Guid.Empty;
               return Guid.Empty;
            }
            else
            {
               // Update saves the contact. Only this branch copies the parsed first and last names
               // back to the request; the branch without duplicate checking leaves them unset.
               contact.Update();
               request.ID = contact.ID;
               request.DupeContacts = null;
               request.FirstName = contact.FirstName;
               request.LastName = contact.LastName;
               return contact.ID;
            }
         }
         else
         {
            contact.Update();
            request.ID = contact.ID;
            request.DupeContacts = null;
            return contact.ID;
         }
      }
      catch (Exception ex)
      {
         // On failure the method falls through to return Guid.Empty with request.ID and
         // request.DupeContacts unchanged. The message built from the exception is not passed to
         // the caller.
         GetMessageForException(ex);
      }
      finally
      {
         if (ActFramework.IsLoggedOn.Equals(true))
         {
            ActFramework.LogOff();
         }
      }
      return Guid.Empty;
   }

   /// <summary>
   /// Gets the contact based on the from field provided.
   /// </summary>
   /// <param name="email"></param>
   /// <param name="info"></param>
   /// <returns></returns>
   [WebMethod(EnableSession = true)]
   public OutlookContact[] GetContactsByEmail(string email, string info)
   {
      // Every failure is swallowed and reported as a null return. A null result therefore means an
      // error, not "no match", since a missing match returns the user's own record instead.
      try
      {
         IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

         bool logOnNeeded = true;
         IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
         if (sessionLoginInfo != null)
         {
            if (databaseInfo.Equals(sessionLoginInfo))
               logOnNeeded = false;
            else
               CustomSessionManager.CurrentDatabase = databaseInfo;
         }
         else
         {
            CustomSessionManager.CurrentDatabase = databaseInfo;
         }

         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         List<Criteria> criteria = new List<Criteria>();

         string tableName = "TBL_CONTACT";
         string emailAddressColumnName = "ANY_ADDRESS";
         string customEntityTableName = "Contact";
         string customFieldColumnName = "Any E-mail Field";
         DomainEnum stringDataType = DomainEnum.String;
         CriteriaColumn colToCheck = null;
         if (colToCheck == null)
         {
            // The search column is taken from the contact table's any-address column when it
            // exists, otherwise from the custom field searchable on the contact entity. Either
            // must be string-typed, or InvalidColumnException is thrown (and swallowed by the
            // catch).
            colToCheck = ActFramework.Lookups.GetCriteriaColumn(tableName, emailAddressColumnName, true);
            if (colToCheck != null)
            {
               if (colToCheck.Column.DataType.DomainEnum != stringDataType)
                  throw new InvalidColumnException(APFWOutlookSrvc.Strings.InvalidColumnDataType);
            }
            else
            {
               colToCheck = ActFramework.Lookups.GetCriteriaColumn(customEntityTableName, customFieldColumnName, false);
               if (colToCheck != null)
               {
                  if (colToCheck.Column.DataType.DomainEnum != stringDataType)
                     throw new InvalidColumnException(APFWOutlookSrvc.Strings.InvalidColumnDataType);
               }
            }
         }
         else
         {
            if (colToCheck.Column.DataType.DomainEnum != stringDataType)
               throw new InvalidColumnException(APFWOutlookSrvc.Strings.InvalidColumnDataType);
         }

         // A null or empty address returns a one-element array holding the logged-on user's own
         // contact record.
         if (email == null || email.Length == 0)
         {
            ContactList resultsList = ActFramework.Contacts.GetContactAsContactList(ActFramework.Contacts.GetMyRecord());
            List<OutlookContact> retVal = new List<OutlookContact>();
            ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);
            retVal.Add(new OutlookContact(resultsList[0], bEmailField));
            return retVal.ToArray();
         }

         // A single equality criterion on the chosen address column, ended with End. The match is
         // on the whole address, not a substring.
         Criteria outlookEmailCriteria = new Criteria(LogicalOperator.End,
                                                      0,
                                                      0,
                                                      colToCheck,
                                                      OperatorEnum.EqualTo,
                                                      email);
         outlookEmailCriteria.Validate();
         criteria.Add(outlookEmailCriteria);

         Criteria[] lookup = criteria.ToArray();
         ContactList results = null;
         // LookupContactsReplace replaces the framework's current lookup. Results are sorted by
         // full name ascending.
         ContactLookup activeLookup = ActFramework.Lookups.LookupContactsReplace(lookup, true, true);
         if (activeLookup != null)
         {
            SortCriteria lnameFnameSort = new SortCriteria(ActFramework.Contacts.GetMutableEntityFieldDescriptor("TBL_CONTACT.FULLNAME", true), ListSortDirection.Ascending);
            results = activeLookup.GetContacts(new SortCriteria[] { lnameFnameSort });

            // When no contact has the address, the caller gets the user's own record rather than
            // an empty array.
            if (results == null || results.Count == 0)
            {
               results = ActFramework.Contacts.GetContactAsContactList(ActFramework.Contacts.GetMyRecord());
            }

            ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);
            List<OutlookContact> returnResults = new List<OutlookContact>();

            for (int i = 0; i < results.Count; i++)
            {
               returnResults.Add(new OutlookContact(results[i], bEmailField));
            }
            return returnResults.ToArray();
         }
      }
      catch
      {
      }
      finally
      {
         // Unlike GetContacts, this call logs the session framework off before returning, so the
         // next session call logs on again.
         if (ActFramework.IsLoggedOn.Equals(true))
         {
            ActFramework.LogOff();
         }
      }
      return null;
   }


   /// <summary>
   /// Lists the databases configured under a virtual name by reading an Admin.xml file located
   /// through the install path stored in the registry. It returns true only when the file exists
   /// and at least one entry survives filtering; otherwise databases keeps its incoming value.
   /// </summary>
   [WebMethod]
   public bool GetSiteDatabases(string virtualName, ref string[] databases)
   {
      bool retVal = false;
      List<string> databaseList = new List<string>();
      if (virtualName == null || virtualName.Equals(string.Empty))
         return false;

      RegistryKey localMachine = Registry.LocalMachine;
      RegistryKey actInstall = localMachine.OpenSubKey(@"SOFTWARE\ACT\Install");

      string programFilesPath = (string)actInstall.GetValue("InstallPath");
      actInstall.Close();
      string adminXmlPath = Path.Combine(programFilesPath, @"PadFiles\Admin.xml");
      if (File.Exists(adminXmlPath))
      {
         retVal = true;

         DataSet adminDataSet = new DataSet("Admin");
         // The schema is inferred from the file itself, so the table order, and hence index 1
         // below, comes from the XML's structure.
         adminDataSet.InferXmlSchema(adminXmlPath, null);
         XmlDataDocument adminXmlDataDocument = new XmlDataDocument(adminDataSet);
         adminXmlDataDocument.Load(adminXmlPath);

         DataView paths = new DataView(adminDataSet.Tables[1]);
         // Single quotes in the virtual name are doubled so that the name stays a string literal
         // inside the DataView filter expression; for example "O'Neil" becomes 'O''Neil'.
         paths.RowFilter = "parent.name='" + virtualName.Replace("'", "''") + "'";
         paths.Sort = "dbName ASC";

         foreach (DataRowView path in paths)
         {
            string rval = string.Empty;
            string dbName = (string)path["dbName"];
            string dbHost = (string)path["dbHost"];
            // Entries come out as "dbName:dbHost", or just "dbName" when the host is blank. A row
            // with a blank database name yields an empty string and is skipped by the length test
            // below, which also drops one-character names.
            if (dbName != string.Empty)
            {
               rval = dbName;

               if (dbHost != string.Empty)
               {
                  rval = rval + ":" + dbHost;
               }
            }

            if (rval.Length > 1)
            {
               databaseList.Add(rval);
            }
         }

         if (databaseList.Count > 0)
         {
            databases = databaseList.ToArray();
         }
         else
         {
            retVal = false;
         }
      }

      return retVal;
   }

   /// <summary>
   /// Logs on with a throwaway framework purely to validate the credentials. Exceptions return
   /// false with a mapped message.
   /// </summary>
   [WebMethod(EnableSession = true)]
   public bool TestLogOn(ref string error, string info)
   {
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);
      ActFramework framework = new ActFramework();
      try
      {
         framework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);
      }
      catch (Exception ex)
      {
         error = GetMessageForException(ex);
         return false;
      }
      finally
      {
         if (framework.IsLoggedOn.Equals(true))
         {
            // A browse-role user still counts as a successful log-on: the method returns true but
            // sets error to the BrowseUserLogon text, so callers must check error even on true.
            if (framework.CurrentUser.Role == framework.Roles.Role_Browse)
            {
               error = APFWOutlookSrvc.Strings.BrowseUserLogon;
            }
            framework.LogOff();
         }
      }

      return true;
   }

   [WebMethod()]
   public VersionCheckResult CheckVersion(string version)
   {
      VersionCheckResult versionCheckReturnVal = VersionCheckResult.Valid;
      bool callCheckMethod = true;
      // In debug mode the "VersionCheckResult" app setting can force a result: "0" gives Valid,
      // "1" ValidUpdateExists, "2" InvalidUpdateRequired. Any other value, or a missing setting,
      // falls back to the real comparison.
      if (IsDebug)
      {
         try
         {
            string debugReturnVal = ConfigurationManager.AppSettings["VersionCheckResult"];
            if (debugReturnVal.Equals("0"))
               callCheckMethod = false;
            else if (debugReturnVal.Equals("1"))
            {
               versionCheckReturnVal = VersionCheckResult.ValidUpdateExists;
               callCheckMethod = false;
            }
            else if (debugReturnVal.Equals("2"))
            {
               versionCheckReturnVal = VersionCheckResult.InvalidUpdateRequired;
               callCheckMethod = false;
            }
         }
         catch { }
      }
      if (callCheckMethod)
      {
         // Both strings are parsed as System.Version. A client version lower than this assembly's
         // version requires an update; an equal or higher client version is Valid. A malformed
         // version string throws out of the web method.
         Version clientVersion = new Version(version);
         Version runningVersion = new Version(GetInstalledVersion());
         int versionComparison = runningVersion.CompareTo(clientVersion);
         if (versionComparison > 0)
            versionCheckReturnVal = VersionCheckResult.InvalidUpdateRequired;
      }
      return versionCheckReturnVal;
   }

   /// <summary>
   /// Returns the version stamp of APFW.
   /// </summary>
   /// <returns></returns>
   [WebMethod()]
   public string GetInstalledVersion()
   {
      // The value is the service assembly's version, which CheckVersion compares against the
      // client's.
      return GetType().Assembly.GetName().Version.ToString();
   }

   /// <summary>
   /// Name search: the search text is split into name parts, and contacts are matched by substring
   /// on last name and then first name. The request is filled only when a last-name part is found;
   /// otherwise it is left unchanged and null is returned.
   /// </summary>
   [WebMethod(EnableSession = true)]
   public string QueryContaining(ref ContactsRequest request, string info)
   {
      string returnmessage = null;
      IDatabaseInfo databaseInfo = GetDatabaseInfoFromEncryptedString(info);

      bool logOnNeeded = true;
      IDatabaseInfo sessionLoginInfo = CustomSessionManager.CurrentDatabase;
      if (sessionLoginInfo != null)
      {
         if (databaseInfo.Equals(sessionLoginInfo))
            logOnNeeded = false;
         else
            CustomSessionManager.CurrentDatabase = databaseInfo;
      }
      else
      {
         CustomSessionManager.CurrentDatabase = databaseInfo;
      }

      try
      {
         if (ActFramework.IsLoggedOn.Equals(false) || logOnNeeded.Equals(true))
         {
            if (ActFramework.IsLoggedOn.Equals(true))
            {
               ActFramework.LogOff();
            }

            ActFramework.LogOn(databaseInfo.UserName, databaseInfo.Password, "SQL", databaseInfo.Host, databaseInfo.Database);

            if (ActFramework.CurrentUser.Role == ActFramework.Roles.Role_Browse)
            {
               try
               {
                  ActFramework.LogOff();
               }
               catch (Exception den)
               {
                  Debug.WriteLine("Error logging off of browse user from GetContacts. " + den.Message);
               }
               throw new PermissionDeniedException("Browse User");
            }
         }

         // The parser is shared by the framework and keeps the parts of the latest Parse call, so
         // the indexer reads below must follow this call directly.
         ActFramework.Contacts.ContactNameParser.Parse(request.SearchString);
         if (ActFramework.Contacts.ContactNameParser[ContactNameParser.NamePartType.Last] != null)
         {
            ContactFieldDescriptor bEmailField = ActFramework.Contacts.GetContactFieldDescriptor(BUSINESS_EMAIL_STRING, true);
            ContactFieldDescriptor lNameField = ActFramework.Contacts.GetContactFieldDescriptor(LASTNAME, true);
            ContactFieldDescriptor fNameField = ActFramework.Contacts.GetContactFieldDescriptor(FIRSTNAME, true);
            SortCriteria[] sortCriteria = new SortCriteria[] { new SortCriteria(lNameField, request.SortOrder),
                                                                new SortCriteria(fNameField, request.SortOrder)};

            // Contains search on last name, replacing the current lookup. For "Jane Smith", if the
            // parser yields last "Smith" and first "Jane", contacts whose last name contains
            // "Smith" are found first.
            ContactLookup cl = ActFramework.Lookups.LookupContactsReplace(ActFramework.Contacts.ContactNameParser[ContactNameParser.NamePartType.Last], OperatorEnum.Contains, lNameField, true, true);
            ContactList lookupResults = cl.GetContacts(sortCriteria);
            // When nothing matches the last name, the search falls back to a first-name Contains
            // lookup instead of narrowing.
            if (lookupResults.Count == 0)
            {
               cl = ActFramework.Lookups.LookupContactsReplace(ActFramework.Contacts.ContactNameParser[ContactNameParser.NamePartType.First], OperatorEnum.Contains, fNameField, true, true);
               lookupResults = cl.GetContacts(sortCriteria);

            }
            else if (ActFramework.Contacts.ContactNameParser[ContactNameParser.NamePartType.First] != null)
            {
               // Narrows the last-name matches to those whose first name also contains the
               // first-name part, so both parts must match.
               cl = ActFramework.Lookups.LookupContactsNarrow(ActFramework.Contacts.ContactNameParser[ContactNameParser.NamePartType.First], OperatorEnum.Contains, fNameField, cl);
               lookupResults = cl.GetContacts(sortCriteria);
            }

            // No paging here: all matches are returned, and TotalContacts equals the array length.
            OutlookContact[] contacts = new OutlookContact[lookupResults.Count];

            for (int i = 0; i < lookupResults.Count; i++)
            {
               contacts[i] = new OutlookContact(lookupResults[i], bEmailField);
            }
            request.Contacts = contacts;
            request.TotalContacts = contacts.Length;
         }
      }
      catch (Exception ex)
      {
         returnmessage = GetMessageForException(ex);
      }

      return returnmessage;
   }

   #endregion
   #endregion

   #region Methods
   /// <summary>
   /// Resolves message recipients to contacts for quick attach. Each recipient is matched by
   /// address and, when allowed, created. The matched IDs are then tagged on a list of all contacts
   /// so that the framework returns them as one ContactList.
   /// </summary>
   private ContactList GetMatchedContacts(ActFramework framework, IEmailHistoryInfo historyInfo, OutlookRecipient[] From, OutlookRecipient[] Cc, OutlookRecipient[] To, QuickAttachContactType option, bool createContact, string dbinfo)
   {
      if (framework == null)
      {
         throw new ArgumentNullException("framework");
      }
      if (historyInfo == null)
      {
         throw new ArgumentNullException("historyInfo");
      }

      List<Guid> guidList = new List<Guid>();

      // None and unknown options add the sender only for task histories; From adds the sender;
      // FromTo, FromCC and FromToCC add the named arrays in that order.
      switch (option)
      {
         case QuickAttachContactType.None:
            if (historyInfo.HistoryType == OutlookHistoryType.Task)
            {
               addGuidToList(framework, From, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            }
            break;
         case QuickAttachContactType.From:
            addGuidToList(framework, From, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            break;
         case QuickAttachContactType.FromTo:
            addGuidToList(framework, From, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            addGuidToList(framework, To, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            break;
         case QuickAttachContactType.FromCC:
            addGuidToList(framework, From, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            addGuidToList(framework, Cc, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            break;
         case QuickAttachContactType.FromToCC:
            addGuidToList(framework, From, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            addGuidToList(framework, To, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            addGuidToList(framework, Cc, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            break;
         default:
            if (historyInfo.HistoryType == OutlookHistoryType.Task)
            {
               addGuidToList(framework, From, createContact, ref guidList, dbinfo, historyInfo.ExcludeMyRecord);
            }
            break;
      }

      // Nothing matched or created: null tells ProcessOutlookHistory to fail with
      // NoContactsFoundException.
      if(guidList == null || guidList.Count == 0)
      {
         return null;
      }

      ContactList recList = null;
      ContactList allRecords = framework.Contacts.GetContacts(null);
      try
      {
         if (guidList != null && guidList.Count > 0)
         {
            // A recipient appearing in both To and Cc adds its ID twice; AddRangeUnique tags it
            // once, so each contact appears only once in the result.
            allRecords.TaggedItems.AddRangeUnique(guidList.ToArray());
         }

         recList = framework.Contacts.GetTaggedContacts(null, allRecords);
      }
      catch(Exception ex)
      {
         throw ex;
      }

      return recList;
   }

   /// <summary>
   /// Appends the contact ID for each recipient in arr. IDs that are Guid.Empty (no match and not
   /// created) are skipped, and so is the current user's ID when excludeMyRecord is set.
   /// </summary>
   private void addGuidToList(ActFramework framework, OutlookRecipient[] arr, bool createContact, ref List<Guid> guidList, string dbinfo, bool excludeMyRecord)
   {
      // Left at Guid.Empty when exclusion is off; the empty-ID test already covers that value, so
      // nothing extra is excluded.
      Guid me = Guid.Empty;
      if (excludeMyRecord)
      {
         me = framework.CurrentUser.ID;
      }

      foreach (OutlookRecipient recipient in arr)
      {
         RecipientInfo info = new RecipientInfo(recipient.EmailAddress, recipient.Name);
         Guid matchContact = MatchContact(framework, info, createContact, dbinfo);
         if (matchContact != Guid.Empty && matchContact != me)
         {
            guidList.Add(matchContact);
         }
      }
   }

   /// <summary>
   /// Matches or creates the contact based on the passed in info
   /// </summary>
   /// <param name="framework"></param>
   /// <param name="info"></param>
   /// <returns></returns>
   private Guid MatchContact(ActFramework framework, IRecipientInfo info, bool createContact, string dbinfo)
   {
      // Returns the found contact's ID, or a newly created one when createContact is set,
      // otherwise Guid.Empty. Creation can also yield Guid.Empty, for example when duplicates
      // block it.
      Guid returnGuid = Guid.Empty;
      Guid foundGuid = Guid.Empty;

      if (!ContactFound(framework, info, ref foundGuid))
      {
         if (createContact)
         {
            // Goes through the CreateContact web method with the encrypted connection string, so
            // creation uses the session framework rather than the framework passed in here.
            returnGuid = CreateContact(info, dbinfo);
         }
      }
      else
      {
         returnGuid = foundGuid;
      }

      return returnGuid;
   }

   /// <summary>
   /// Uses email address and fullname to see if the contact exists in the system
   /// </summary>
   /// <param name="framework"></param>
   /// <param name="info"></param>
   /// <param name="theGuid"></param>
   /// <returns></returns>
   private bool ContactFound(ActFramework framework, IRecipientInfo info, ref Guid theGuid)
   {
      // A match counts only when it is unique: one contact with the address, or, among several,
      // exactly one whose full name also equals the recipient name. Any exception, including a
      // failed lookup, is reported as "not found".
      bool found = false;

      try
      {
         List<Criteria> criteria = new List<Criteria>();
         ContactList results = null;

         CriteriaColumn emailColumn = framework.Lookups.GetCriteriaColumn("TBL_CONTACT.ANY_ADDRESS", true);
         AddToCriteria(criteria, emailColumn, info.Email);

         if (criteria.Count > 0)
         {
            // AddToCriteria creates criteria joined with Or, so the last one must be switched to
            // End to close the expression. With a single criterion this turns its Or into End.
            criteria[criteria.Count - 1].LogicalOperator = LogicalOperator.End;
            ContactLookup emailLookup = framework.Lookups.LookupContactsReplace(criteria.ToArray(), true, true);

            if (emailLookup != null)
            {
               results = emailLookup.GetContacts(null);
               if (results.Count > 0)
               {
                  if (results.Count == 1)
                  {
                     theGuid = results[0].ID;
                     found = true;
                  }
                  else
                  {
                     List<Criteria> nameCriteria = new List<Criteria>();
                     CriteriaColumn nameColumn = framework.Lookups.GetCriteriaColumn("TBL_CONTACT.FULLNAME", true);
                     AddToCriteria(nameCriteria, nameColumn, info.Name);
                     nameCriteria[nameCriteria.Count - 1].LogicalOperator = LogicalOperator.End;
                     // Narrowing keeps the e-mail matches and adds the full-name equality. Two
                     // contacts sharing both address and name still give no match.
                     ContactLookup nameLookup = framework.Lookups.LookupContactsNarrow(nameCriteria.ToArray(), emailLookup);
                     if (nameLookup != null)
                     {
                        results = nameLookup.GetContacts(null);
                        if (results.Count > 0 && results.Count == 1)
                        {
                           theGuid = results[0].ID;
                           found = true;
                        }
                     }
                  }
               }
            }
         }
      }
      catch 
      { }

      return found;
   }

   /// <summary>
   /// Creates a new contact in the application with the passed in info.
   /// </summary>
   /// <param name="info"></param>
   /// <param name="dbinfo"></param>
   /// <returns></returns>
   private Guid CreateContact(IRecipientInfo info, string dbinfo)
   {
      // Builds a request holding only the name and address. Duplicate checking in the web method
      // can still block creation, and this then returns Guid.Empty.
      Guid retVal = Guid.Empty;
      CreateContactRequest request = new CreateContactRequest();

      request.FullName = info.Name;
      request.bEmail = info.Email;

      retVal = CreateContact(ref request, dbinfo);

      return retVal;
   }

   /// <summary>
   /// Resolves contacts for non-quick-attach histories. When RecordToEmailAddresses is set it ORs
   /// together equality tests on every non-blank address; it then adds the contact IDs listed in
   /// the history XML and returns everything tagged on the all-contacts list.
   /// </summary>
   private ContactList CreateContactList(ActFramework framework, IEmailHistoryInfo historyInfo, string[] emailAddresses)
   {
      List<Criteria> criteria = new List<Criteria>();
      ContactList recList = null;
      ContactList allRecords = framework.Contacts.GetContacts(null);
      try
      {
         if (historyInfo.RecordToEmailAddresses.Equals(true))
         {
            CriteriaColumn emailColumn = framework.Lookups.GetCriteriaColumn("TBL_CONTACT.ANY_ADDRESS", true);
            if (emailAddresses != null)
            {
               foreach (string emailAddress in emailAddresses)
               {
                  if (emailAddress.Trim().Length > 0)
                  {
                     AddToCriteria(criteria, emailColumn, emailAddress);
                  }
               }
            }
            if (criteria.Count > 0)
            {
               criteria[criteria.Count - 1].LogicalOperator = LogicalOperator.End;
               ContactLookup emailLookup = framework.Lookups.LookupContactsReplace(criteria.ToArray(), true, true);
               // The address lookup replaces the framework's current lookup. Its keys are tagged,
               // then recList is replaced by the combined tagged list below.
               recList = emailLookup.GetContacts(null);
               allRecords.TaggedItems.AddRangeUnique(recList.Keys);
            }
         }

         if (historyInfo.Contacts != null && historyInfo.Contacts.Count > 0)
         {
            allRecords.TaggedItems.AddRangeUnique(historyInfo.Contacts.ToArray());
         }

         // With no address matches and no XML contacts, nothing is tagged, and the resulting list
         // is what ProcessOutlookHistory's empty check rejects.
         recList = framework.Contacts.GetTaggedContacts(null, allRecords);
      }
      catch (Exception ex)
      {
         throw ex;
      }

      return recList;
   }

   /// <summary>
   /// Only InvalidLogonException triggers the retry with the fallback credentials. Other log-on
   /// errors propagate unchanged, and without fallback info the original exception is rethrown.
   /// </summary>
   private void OpenDatabase(ActFramework framework, string user, string password, string host, string database, IDatabaseInfo openOnFailInfo)
   {
      try
      {
         framework.LogOn(user, password, host, database);
      }
      catch (InvalidLogonException)
      {
         if (openOnFailInfo != null)
         {
            framework.LogOn(openOnFailInfo.UserName, openOnFailInfo.Password, openOnFailInfo.Host, openOnFailInfo.Database);
         }
         else
         {
            throw;
         }
      }
   }

   /// <summary>
   /// Always appends an Or-joined equality test. Callers must set the last entry's operator to End
   /// before running the lookup.
   /// </summary>
   private void AddToCriteria(List<Criteria> criteriaList, CriteriaColumn criteriaColumn, object value)
   {
      criteriaList.Add(new Criteria(LogicalOperator.Or, 0, 0, criteriaColumn, OperatorEnum.EqualTo, value));
   }

   /// <summary>
   /// Parses the decrypted history XML whose root element is "outlookhistory". Each option
   /// attribute that is present and non-empty overrides the EmailHistoryInfo default. When
   /// "encoded" is true, values pass through XmlConvert.DecodeName, so "a_x0020_b" becomes "a b".
   /// Any parsing failure, such as a non-boolean flag, is wrapped in one exception carrying the
   /// ErrorReadingXml text.
   /// </summary>
   private EmailHistoryInfo ReadHistoryXml(string xmlString, ref string host, ref string database, ref string username, ref string password)
   {
      EmailHistoryInfo historyInfo = new EmailHistoryInfo();
      if (xmlString != null && xmlString.Length > 0)
      {
         try
         {
            XmlDocument document = new XmlDocument();
            // With no resolver, the document does not resolve external references such as DTDs
            // while loading.
            document.XmlResolver = null;
            document.LoadXml(xmlString);
            XmlNode historyNode = document.SelectSingleNode("outlookhistory");
            if (historyNode != null)
            {
               bool encoded = false;
               XmlNode attribute = historyNode.Attributes.GetNamedItem("encoded");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  encoded = bool.Parse(attribute.Value);
               }

               attribute = historyNode.Attributes.GetNamedItem("type");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  // The type and format attributes hold the numeric enum values, cast directly, so
                  // a number outside the defined values is accepted as is.
                  historyInfo.HistoryType = (OutlookHistoryType)int.Parse(value);
               }

               attribute = historyNode.Attributes.GetNamedItem("formatoptions");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  historyInfo.HistoryFormatOptions = (HistoryFormatOptions)int.Parse(value);
               }

               attribute = historyNode.Attributes.GetNamedItem("recordtosender");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  historyInfo.RecordToSenderAddress = bool.Parse(value);
               }

               attribute = historyNode.Attributes.GetNamedItem("excludemyrecord");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  historyInfo.ExcludeMyRecord = bool.Parse(value);
               }

               attribute = historyNode.Attributes.GetNamedItem("createmissingcontacts");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  historyInfo.CreateMissingContacts = bool.Parse(value);
               }

               attribute = historyNode.Attributes.GetNamedItem("historyprivateoption");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  historyInfo.HistoryPrivateOption = bool.Parse(value);
               }

               attribute = historyNode.Attributes.GetNamedItem("recordtoemailcontacts");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  historyInfo.RecordToEmailAddresses = bool.Parse(value);
               }

               attribute = historyNode.Attributes.GetNamedItem("quickattachcontacttype");
               if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
               {
                  string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                  // Parsed case-insensitively by name; Enum.Parse also accepts a numeric string
                  // here.
                  historyInfo.QuickAttachContactType = (QuickAttachContactType)Enum.Parse(typeof(QuickAttachContactType), value, true);
               }

               XmlNodeList nodes = historyNode.SelectNodes("contacts/contact");
               if (nodes != null && nodes.Count > 0)
               {
                  List<Guid> contactIds = new List<Guid>();
                  foreach (XmlNode contactNode in nodes)
                  {
                     encoded = false;
                     // Re-reads the flag from the root element, not from the contact node, so the
                     // root's "encoded" setting governs the contact IDs too.
                     attribute = historyNode.Attributes.GetNamedItem("encoded");
                     if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                     {
                        encoded = bool.Parse(attribute.Value);
                     }

                     attribute = contactNode.Attributes.GetNamedItem("id");
                     if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                     {
                        // An ID that is not a valid GUID is skipped without failing the whole
                        // document.
                        try
                        {
                           string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                           contactIds.Add(new Guid(value));
                        }
                        catch (Exception)
                        {
                        }
                     }
                  }
                  historyInfo.Contacts = contactIds;
               }

               nodes = historyNode.SelectNodes("database/data");
               if (nodes != null && nodes.Count > 0)
               {
                  foreach (XmlNode dataNode in nodes)
                  {
                     encoded = false;
                     attribute = historyNode.Attributes.GetNamedItem("encoded");
                     if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                     {
                        encoded = bool.Parse(attribute.Value);
                     }

                     attribute = dataNode.Attributes.GetNamedItem("name");
                     if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                     {
                        string name = attribute.Value;
                        if (encoded)
                        {
                           name = XmlConvert.DecodeName(name);
                        }

                        attribute = dataNode.Attributes.GetNamedItem("value");
                        if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                        {
                           string value = encoded ? XmlConvert.DecodeName(attribute.Value) : attribute.Value;
                           // Unknown names are ignored. The password value is decrypted once more
                           // by the helper after decoding, while host, database and username are
                           // used as read.
                           switch (name)
                           {
                              case "host":
                                 host = value;
                                 break;
                              case "database":
                                 database = value;
                                 break;
                              case "username":
                                 username = value;
                                 break;
                              case "password":
                                 EmailInfoHistoryHelper helper = new EmailInfoHistoryHelper();
                                 password = helper.Decrypt(value);
                                 break;
                           }
                        }
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            throw new Exception(APFWOutlookSrvc.Strings.ErrorReadingXml, ex);
         }
      }

      return historyInfo;
   }

   /// <summary>
   /// Copies the attachment stream to the file in chunks of the attachment's ChunkSize. Each buffer
   /// is decrypted with Decrypt2 and the first bytesRead bytes are written. FileMode.Create
   /// overwrites any existing file of that name.
   /// </summary>
   private void SaveAttachment(DimeAttachment dimeAttachment, string fileName)
   {
      Security security = new Security();
      using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
      {
         byte[] buffer = new byte[dimeAttachment.ChunkSize];
         int bytesRead;
         while ((bytesRead = dimeAttachment.Stream.Read(buffer, 0, buffer.Length)) > 0)
         {
            fileStream.Write(security.Decrypt2(buffer), 0, bytesRead);
         }
      }
   }

   /// <summary>
   /// Maps an exception to a client message through the error-message service, keyed mostly by the
   /// exception's full type name. Some types supply format arguments: the file name, the validation
   /// message, or the address-book host, database and user.
   /// </summary>
   private string GetMessageForException(Exception e)
   {
      string message = string.Empty;
      if (e is FileNotFoundException)
      {
         FileNotFoundException fileException = e as FileNotFoundException;
         // A file exception without a usable FileName falls back to its Message as the format
         // argument.
         string fileName = (fileException.FileName == null || fileException.FileName.Trim().Equals(string.Empty)) ? fileException.Message : fileException.FileName;
         message = string.Format(WebErrorMessageHandlerService.ErrorMessages.GetMessage(e.GetType().ToString()), fileName);
      }
      else if (e is XmlSchemaValidationException)
      {
         message = string.Format(WebErrorMessageHandlerService.ErrorMessages.GetMessage(e.GetType().ToString()), e.Message);
      }
      else if (e is AddressBookEntryNotFoundException)
      {
         AddressBookEntryNotFoundException addressBookException = (AddressBookEntryNotFoundException)e;
         message = string.Format(WebErrorMessageHandlerService.ErrorMessages.GetMessage(e.GetType().ToString()), addressBookException.AdrressBook.Host, addressBookException.AdrressBook.Database, addressBookException.AdrressBook.UserName);
      }
      else if (e is HistoryException)
      {
         message = WebErrorMessageHandlerService.ErrorMessages.GetMessage(((HistoryException)e).ErrorType);
      }
      else if (e is InvalidLogonException)
      {
         // Log-on failures return the bare type name, which the client can compare directly.
         message = e.GetType().ToString();
      }
      else
      {
         message = WebErrorMessageHandlerService.ErrorMessages.GetMessage(e.GetType().ToString());
      }

      // When the service has no message for the key, the exception's own Message is used, and its
      // type name when that is blank as well.
      if (message.Trim().Length.Equals(0))
      {
         if (e.Message.Trim().Equals(string.Empty))
            message = e.GetType().ToString();
         else
            message = e.Message;
      }
      return message;
   }

   /// <summary>
   /// Sets one contact field by its descriptor name through the session framework. Null values are
   /// skipped, and failures such as an unknown field name or a rejected value are silently ignored.
   /// </summary>
   private void SetContactFieldDescriptor(Contact c, string name, object val)
   {
      try
      {
         if (val != null)
         {
            ContactFieldDescriptor field = ActFramework.Contacts.GetContactFieldDescriptor(name, true);
            field.SetValue(c, val);
         }
      }
      catch (Exception)
      {
      }
   }

   /// <summary>
   /// Produces a one-element array holding the "PARENTCOMPANYID IS NULL" filter. The count steps
   /// leave count at 1 and fill index 0 through the pre-decrement, so GetCompanies lists only
   /// top-level companies.
   /// </summary>
   private IFilterCriteria[] GetFilterCriteria()
   {
      int count = 0;
      IFilterCriteria parentFilter = null;
      parentFilter = new StaticTextFilterCriteria("PARENTCOMPANYID IS NULL");
      if (parentFilter != null)
      {
         count++;
      }

      IFilterCriteria[] filters = new IFilterCriteria[count];
      if (parentFilter != null)
      {
         filters[--count] = parentFilter;
      }
      return filters;
   }

   /// <summary>
   /// Builds the contact list behind GetContacts and GetAddressBookContacts. It sorts by last name
   /// for the Contact column and by company name otherwise. It filters by a Contains search on the
   /// lookup column unless the search is empty, null or "|*ALL*|", and can also require data in the
   /// business e-mail field.
   /// </summary>
   private ContactList LookupOnAllContacts(ActFramework framework, string searchString, ColumnLookupSortType lookupType, bool mustContainEmailAddress, ListSortDirection sortDirection, ColumnLookupSortType sortColumn)
   {
      SortCriteria[] sortCriteria = null;
      List<Criteria> criteria = new List<Criteria>();
      ContactLookup lookup = null;
      CriteriaColumn emailColumn = framework.Lookups.GetCriteriaColumn(BUSINESS_EMAIL_STRING, true);

      if (ColumnLookupSortType.Contact.Equals(sortColumn))
      {
         sortCriteria = new SortCriteria[] { new SortCriteria(framework.Contacts.GetMutableEntityFieldDescriptor(LASTNAME, true), sortDirection) };
      }
      else
      {
         sortCriteria = new SortCriteria[] { new SortCriteria(framework.Contacts.GetMutableEntityFieldDescriptor(COMPANYNAME, true), sortDirection) };
      }

      if (searchString != string.Empty && searchString != null && searchString != "|*ALL*|")
      {
         if (mustContainEmailAddress.Equals(true))
         {
            // The e-mail test is joined with And so that it further restricts the search criterion
            // that follows, which closes the expression with End.
            criteria.Add(new Criteria(LogicalOperator.And, 0, 0, emailColumn, OperatorEnum.ContainsData, ValueEnum.ContainsData));
         }
         criteria.Add(new Criteria(LogicalOperator.End, 0, 0, GetCriteriaColumn(framework, lookupType), OperatorEnum.Contains, searchString));
         lookup = framework.Lookups.LookupContactsReplace(criteria.ToArray(), true, true);
         return lookup.GetContacts(sortCriteria);
      }

      if (mustContainEmailAddress.Equals(true))
      {
         criteria.Add(new Criteria(LogicalOperator.End, 0, 0, emailColumn, OperatorEnum.ContainsData, ValueEnum.ContainsData));
         lookup = framework.Lookups.LookupContactsReplace(criteria.ToArray(), true, true);
         return lookup.GetContacts(sortCriteria);
      }

      // Neither a search nor an e-mail requirement: all contacts are returned, sorted, without
      // replacing the current lookup.
      return framework.Contacts.GetContacts(sortCriteria);
   }

   /// <summary>
   /// Looks in the session's cached company list first, then queries the single ID. It returns null
   /// when not found, when the query returns other than exactly one company, or on any exception.
   /// </summary>
   private Act.Framework.MutableEntities.MutableEntity GetCompanyFromGuid(ActFramework framework, Guid id)
   {
      Company company = null;
      try
      {
         if (CustomSessionManager.CompanyInfo.CompanyList != null)
         {
            int index = CustomSessionManager.CompanyInfo.CompanyList.IndexOfKey(id);
            if (index != -1)
            {
               company = CustomSessionManager.CompanyInfo.CompanyList[index];
            }
         }

         if (company == null)
         {
            CompanyList companies = framework.Companies.GetCompaniesByID(null, new Guid[] { id });
            if (companies != null && companies.Count == 1)
            {
               company = companies[0];
            }
         }
      }
      catch (Exception)
      {
         company = null;
      }
      return company;
   }

   /// <summary>
   /// Group counterpart of GetCompanyFromGuid, using the GroupList cached by GetGroups and falling
   /// back to GetGroupsByID, with the same null rules.
   /// </summary>
   private Act.Framework.MutableEntities.MutableEntity GetGroupFromGuid(ActFramework framework, Guid id)
   {
      Group group = null;
      try
      {
         if (CustomSessionManager.GroupInfo.GroupList != null)
         {
            int index = CustomSessionManager.GroupInfo.GroupList.IndexOfKey(id);
            if (index != -1)
            {
               group = CustomSessionManager.GroupInfo.GroupList[index];
            }
         }

         if (group == null)
         {
            GroupList groups = framework.Groups.GetGroupsByID(null, new Guid[] { id });
            if (groups != null && groups.Count == 1)
            {
               group = groups[0];
            }
         }
      }
      catch (Exception)
      {
         group = null;
      }
      return group;
   }

   /// <summary>
   /// Contact lookups search the last-name column; every other lookup type searches the
   /// company-name column.
   /// </summary>
   private CriteriaColumn GetCriteriaColumn(ActFramework framework, ColumnLookupSortType lookupType)
   {
      if (ColumnLookupSortType.Contact.Equals(lookupType))
      {
         return framework.Lookups.GetCriteriaColumn("TBL_CONTACT", "LASTNAME", true);
      }
      return framework.Lookups.GetCriteriaColumn("TBL_CONTACT", "COMPANYNAME", true);
   }

   /// <summary>
   /// Re-finds client-selected contacts. Each one matches either by exact business e-mail or by
   /// exact first and last name (last name alone when no first name is known). The entries are
   /// Or-joined, and the last contact's final criterion uses End. Any failure returns null, which
   /// GetContacts treats as "nothing selected".
   /// </summary>
   private ContactList LookupSelectedContacts(ActFramework framework, OutlookContact[] contacts)
   {
      try
      {
         CriteriaColumn emailColumn = framework.Lookups.GetCriteriaColumn(BUSINESS_EMAIL_STRING, true);
         CriteriaColumn firstNameColumn = framework.Lookups.GetCriteriaColumn(FIRSTNAME, true);
         CriteriaColumn lastNameColumn = framework.Lookups.GetCriteriaColumn(LASTNAME, true);
         List<Criteria> criteria = new List<Criteria>();
         LogicalOperator joinOperator = LogicalOperator.Or;

         for (int i = 0; i < contacts.Length; i++)
         {
            OutlookContact contact = contacts[i];
            if (i >= contacts.Length - 1)
            {
               joinOperator = LogicalOperator.End;
            }

            string lastName = "";
            string firstName = "";
            // Names containing a comma are read as "Last, First". For "Smith, Jane" the comma is
            // at index 5, so the last name is "Smith" and the first name starts at index 7,
            // "Jane". "Smith," leaves the first name empty. A leading comma falls to the parser
            // branch.
            int commaIndex = contact.Name.IndexOf(',');
            if (commaIndex > 0)
            {
               lastName = contact.Name.Substring(0, commaIndex);
               firstName = "";
               if (contact.Name.Length > commaIndex + 2)
               {
                  firstName = contact.Name.Substring(commaIndex + 2);
               }
            }
            else
            {
               framework.Contacts.ContactNameParser.Parse(contact.Name);
               lastName = framework.Contacts.ContactNameParser[ContactNameParser.NamePartType.Last];
               // The parser may return null for the first name; it is turned into an empty string
               // so the length test below works. The last name is used as returned.
               firstName = framework.Contacts.ContactNameParser[ContactNameParser.NamePartType.First] ?? string.Empty;
            }

            criteria.Add(new Criteria(LogicalOperator.Or, 1, 0, emailColumn, OperatorEnum.EqualTo, contact.EmailAddress));
            if (firstName.Length > 0)
            {
               criteria.Add(new Criteria(LogicalOperator.And, 1, 0, firstNameColumn, OperatorEnum.EqualTo, firstName));
               criteria.Add(new Criteria(joinOperator, 0, 2, lastNameColumn, OperatorEnum.EqualTo, lastName));
            }
            else
            {
               criteria.Add(new Criteria(joinOperator, 0, 1, lastNameColumn, OperatorEnum.EqualTo, lastName));
            }
         }

         ContactLookup lookup = framework.Lookups.LookupContactsReplace(criteria.ToArray(), true, true);
         if (lookup != null)
         {
            return lookup.GetContacts(null);
         }
      }
      catch (Exception)
      {
      }
      return null;
   }

   /// <summary>
   /// The decrypted string must hold at least four pipe-separated parts, otherwise indexing throws.
   /// The fourth part is decrypted again by the helper before DatabaseInfo is built.
   /// </summary>
   private IDatabaseInfo GetDatabaseInfoFromEncryptedString(string info)
   {
      Security security = new Security();
      info = security.Decrypt(info);
      string[] parts = info.Split(new char[] { '|' });
      EmailInfoHistoryHelper helper = new EmailInfoHistoryHelper();
      return new DatabaseInfo(parts[0], parts[1], parts[2], helper.Decrypt(parts[3]));
   }
   #endregion

   #region Properties
   /// <summary>
   /// Debug mode is on when the "Debug" app setting parses to a non-zero integer. A missing or
   /// non-numeric value throws inside the try and leaves debug off.
   /// </summary>
   private bool IsDebug
   {
      get
      {
         bool debug = false;
         try
         {
            string debugSetting = ConfigurationManager.AppSettings["Debug"];
            if (int.Parse(debugSetting).Equals(0).Equals(false))
            {
               debug = true;
            }
         }
         catch (Exception)
         {
         }
         return debug;
      }
   }

   /// <summary>
   /// Looks up this session's state store by session ID on every access. It needs an enabled
   /// session, since Context.Session is null otherwise.
   /// </summary>
   private CustomSessionManager CustomSessionManager
   {
      get
      {
         return SessionStore.Get(Context.Session.SessionID);
      }
   }

   /// <summary>
   /// Lazily creates one ActFramework per session, so the lookup methods share its log-on state
   /// across calls.
   /// </summary>
   private ActFramework ActFramework
   {
      get
      {
         if (CustomSessionManager.Framework == null)
         {
            CustomSessionManager.Framework = new ActFramework();
         }
         return CustomSessionManager.Framework;
      }
      set
      {
         // Setting null logs off and disposes the stored framework only when it is logged on; a
         // logged-off framework is just released. The new value is stored in either case.
         if (value == null && CustomSessionManager.Framework != null)
         {
            if (CustomSessionManager.Framework.IsLoggedOn.Equals(true))
            {
               CustomSessionManager.Framework.LogOff();
               CustomSessionManager.Framework.Dispose();
            }
         }
         CustomSessionManager.Framework = value;
      }
   }
   #endregion
}
