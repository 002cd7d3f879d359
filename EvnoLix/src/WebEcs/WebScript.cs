/*
 * Loads named settings from a fixed XML file into public string fields that start with built-in
 * defaults: directories, site address parts, form and field names, link texts, page messages, URLs
 * and javascript: strings. InitializeWebScript opens the file if it exists, walks its nodes and
 * hands each start element to ProcessXmlElement. ProcessXmlElement compares the element name with
 * the name constants and copies that element's text into the matching field. Elements with
 * unrecognized names are ignored, and fields whose elements are absent keep their defaults.
 * Callers see file values only after InitializeWebScript has run.
 */
using System.Xml;
using System.IO;
using IeDriver = WebEcs.WebDriver;

namespace WebEcs
{
  public class WebScript
  {
  /// <summary>
  /// Fixed absolute path read by InitializeWebScript; nothing in this class lets a caller point it
  /// at another file.
  /// </summary>
  private const string EVNOLIX_SCRIPT_FILE = @"c:\norrimex\ecs\EvraDex\EvraDexScript.ccs";

  /// <summary>
  /// Each constant below is the exact, case-sensitive element name that ProcessXmlElement compares
  /// with the reader's Name. The names must stay distinct: after a match the reader rests on that
  /// element's end tag, whose Name is the same, and the remaining checks still compare against it.
  /// </summary>
  private const string  SCRIPT_VERSION              = "ScriptVersion";
  private const string  UPLOAD_DIRECTORY            = "UploadDirectory";
  private const string  DOWNLOAD_DIRECTORY          = "DownloadDirectory";

  private const string EVRADEX_URL                   = "Url";
  private const string EVRADEX_DOMAIN                = "Domain";
  private const string EVRADEX_HOST                  = "Host";

  private const string MAIN_FORM_NAME               = "MainFormName";

  private const string NOT_SIGNED_ON_TITLE          = "NotSignedOnTitle";
  private const string USERNAME_EDITBOX             = "UsernameEditBox";
  private const string PASSWORD_EDITBOX             = "PasswordEditBox";
  private const string SIGN_ON_FORM_NAME            = "SignOnFormName";
  private const string INVALID_SIGN_ON_MESSAGE      = "InvalidSignOnMessage";

  private const string CHANGE_PASSWORD_MESSAGE      = "ChangePasswordMessage";
  private const string NEW_PASSWORD_EDITBOX         = "NewPasswordEditBox";
  private const string NEW_PASSWORD_AGAIN_EDITBOX   = "NewPasswordAgainEditBox";
  private const string CHANGE_PASSWORD_BUTTON       = "ChangePasswordButton";
  private const string CHANGE_PASSWORD_FORM         = "ChangePasswordForm";
  private const string CHANGE_PASSWORD_OK_MESSAGE   = "ChangePasswordOkMessage";

  private const string ACCOUNT_OPTIONS_LINK         = "AccountOptionsLink";
//  Home
  private const string RETURN_TO_HOME_PAGE_LINK     = "ReturnToHomePageLink";
  private const string ACCOUNT_OPTIONS_HOME_URL     = "AccountOptionsHomeUrl";

  private const string WIZARD_ACCOUNT_OPTIONS_URL   = "WizardAccountOptionsUrl";
  private const string WIZARD_INSTALLATION_URL      = "WizardInstallationUrl";

  //  javascript:EnableWizardActiveX(0)
  private const string ENABLE_WIZARD_JAVA_SCRIPT    = "EnableWizardJavaScript";
  //  javascript:DisableWizardActiveX(0)
  private const string DISABLE_WIZARD_JAVA_SCRIPT   = "DisableWizardJavaScript";
  //  javascript:ConfigureWizardActiveX(0)
  private const string CONFIGURE_WIZARD_JAVA_SCRIPT = "ConfigureWizardJavaScript";

  private const string PICK_A_FILE_FOR_UPLOAD_MESSAGE = "PickAFileForUploadMessage";
  private const string FILE_UPLOAD_EDITBOX            = "FileUploadEditBox";
  private const string FILE_UPLOAD_BUTTON             = "FileUploadButton";
  private const string FILE_UPLOAD_URL                = "FileUploadUrl";
  private const string POST_UPLOAD_SUCCESS_MESSAGE    = "PostUploadSuccessMessage";
  private const string RUN_UPLOAD_WIZARD_JAVASCRIPT   = "RunUploadWizardJavaScript";

  private const string FOLDER_VIEW_LINK               = "FolderViewLink";
  private const string DISTRIBUTION_LINK              = "DistributionLink";
  private const string DOWNLOAD_FROM_LINK             = "DownloadFromLink";
  private const string DOWNLOAD_FM_LINK               = "DownloadFmLink";

  private const string AUDIT_FOLDER_LINK              = "AuditFolderLink";
  private const string REMIT_FOLDER_LINK              = "RemitFolderLink";

  private const string DOWNLOAD_LIST_FILTER           = "DownloadListFilter";
  private const string DOWNLOAD_FILE_LINK             = "DownloadFileLink";

  private const string SIGN_OUT_LINK                  = "SignOutLink";

    public void InitializeWebScript()
    {
      // With no file the method returns without error, and every field keeps the default it was
      // initialized with.
      if (File.Exists(EVNOLIX_SCRIPT_FILE))
      {
        // The reader is closed when the read ends, also when malformed XML stops it.
        XmlTextReader xtrReader = new XmlTextReader(EVNOLIX_SCRIPT_FILE);
        try
        {
          // A null resolver stops the reader from resolving external resources, such as an
          // external DTD or entities the file refers to.
          xtrReader.XmlResolver = null;

          //  Step over start-element for Script.
          xtrReader.Read();

          // IsStartElement first moves past whitespace, comments and processing instructions to
          // the next content node, then reports whether that node is a start element. Text and end
          // tags fall through to the next Read.
          while (xtrReader.Read())
          {
            if (xtrReader.IsStartElement())
            { 
              // If the root element arrives here, for example because an XML declaration used up
              // the first Read, it is ignored unless its name equals a recognized name.
              ProcessXmlElement(xtrReader);
            }//  end if (IsStartElement)
          }//  end while
        }
        finally
        {
          xtrReader.Close();
        }
      }//  end if (EvnoLix Script file found)
    }//  end InitializeWebScript

    /// <summary>
    /// Each block follows one pattern. On a name match, Read steps from the start tag onto the text
    /// node, and ReadString returns the text and leaves the reader on the element's end tag; the
    /// outer loop's next Read moves past it. Example:
    /// &lt;UploadDirectory&gt;d:\in\&lt;/UploadDirectory&gt; sets sUploadDirectory to d:\in\
    /// exactly, with no trimming and no separator added.
    /// </summary>
    public void ProcessXmlElement(XmlTextReader xtrReader)
    {
      // The checks are independent ifs, not else-ifs. Only one matches per call because all names
      // differ, and a repeated element in the file overwrites the value set by the earlier one.
      if (xtrReader.Name == SCRIPT_VERSION) 
      { xtrReader.Read();  sVersion = xtrReader.ReadString(); }

      if (xtrReader.Name == UPLOAD_DIRECTORY) 
      { xtrReader.Read();  sUploadDirectory = xtrReader.ReadString(); }

      if (xtrReader.Name == DOWNLOAD_DIRECTORY) 
      { xtrReader.Read();  sDownloadDirectory = xtrReader.ReadString(); }

      if (xtrReader.Name == EVRADEX_URL) 
      { xtrReader.Read();  sEvraDexUrl = xtrReader.ReadString(); }

      if (xtrReader.Name == EVRADEX_DOMAIN) 
      { xtrReader.Read();  sEvraDexDomain = xtrReader.ReadString(); }

      if (xtrReader.Name == EVRADEX_HOST) 
      { xtrReader.Read();  sEvraDexHost = xtrReader.ReadString(); }

      if (xtrReader.Name == MAIN_FORM_NAME) 
      { xtrReader.Read();  sMainFormName = xtrReader.ReadString(); }

      if (xtrReader.Name == NOT_SIGNED_ON_TITLE) 
      { xtrReader.Read();  sNotSignedOnTitle = xtrReader.ReadString(); }

      if (xtrReader.Name == USERNAME_EDITBOX) 
      { xtrReader.Read();  sUsernameEditBox = xtrReader.ReadString(); }

      if (xtrReader.Name == PASSWORD_EDITBOX) 
      { xtrReader.Read();  sPasswordEditBox = xtrReader.ReadString(); }

      if (xtrReader.Name == SIGN_ON_FORM_NAME) 
      { xtrReader.Read();  sSignOnFormName = xtrReader.ReadString(); }

      if (xtrReader.Name == INVALID_SIGN_ON_MESSAGE) 
      { xtrReader.Read();  sInvalidSignOnMessage = xtrReader.ReadString(); }

      if (xtrReader.Name == CHANGE_PASSWORD_MESSAGE) 
      { xtrReader.Read();  sChangePasswordMessage = xtrReader.ReadString(); }

      if (xtrReader.Name == NEW_PASSWORD_EDITBOX) 
      { xtrReader.Read();  sNewPasswordEditBox = xtrReader.ReadString(); }

      if (xtrReader.Name == NEW_PASSWORD_AGAIN_EDITBOX) 
      { xtrReader.Read();  sNewPasswordAgainEditBox = xtrReader.ReadString(); }

      if (xtrReader.Name == CHANGE_PASSWORD_BUTTON) 
      { xtrReader.Read();  sChangePasswordButton = xtrReader.ReadString(); }

      if (xtrReader.Name == CHANGE_PASSWORD_FORM) 
      { xtrReader.Read();  sChangePasswordForm = xtrReader.ReadString(); }

      if (xtrReader.Name == CHANGE_PASSWORD_OK_MESSAGE) 
      { xtrReader.Read();  sChangePasswordOkMessage = xtrReader.ReadString();  }

      if (xtrReader.Name == ACCOUNT_OPTIONS_LINK) 
      { xtrReader.Read();  sAccountOptionsLink = xtrReader.ReadString();  }

      if (xtrReader.Name == RETURN_TO_HOME_PAGE_LINK) 
      { xtrReader.Read();  sReturnToHomePageLink = xtrReader.ReadString();  }

      if (xtrReader.Name == ACCOUNT_OPTIONS_HOME_URL) 
      { xtrReader.Read();  sAccountOptionsHomeUrl = xtrReader.ReadString();  }

      // WizardInstallationUrl is checked before WizardAccountOptionsUrl, the reverse of the
      // constant order; since the names differ, the order has no effect.
      if (xtrReader.Name == WIZARD_INSTALLATION_URL) 
      { xtrReader.Read();  sWizardInstallationUrl = xtrReader.ReadString();  }

      if (xtrReader.Name == WIZARD_ACCOUNT_OPTIONS_URL) 
      { xtrReader.Read();  sWizardAccountOptionsUrl = xtrReader.ReadString();  }

      if (xtrReader.Name == ENABLE_WIZARD_JAVA_SCRIPT) 
      { xtrReader.Read();  sEnableWizardJavaScript = xtrReader.ReadString(); }

      if (xtrReader.Name == DISABLE_WIZARD_JAVA_SCRIPT) 
      { xtrReader.Read();  sDisableWizardJavaScript = xtrReader.ReadString(); }

      if (xtrReader.Name == CONFIGURE_WIZARD_JAVA_SCRIPT) 
      { xtrReader.Read();  sConfigureWizardJavaScript = xtrReader.ReadString(); }

      if (xtrReader.Name == PICK_A_FILE_FOR_UPLOAD_MESSAGE) 
      { xtrReader.Read();  sPickAFileForUploadMessage = xtrReader.ReadString();  }

      if (xtrReader.Name == FILE_UPLOAD_EDITBOX) 
      { xtrReader.Read();  sFileUploadEditBox = xtrReader.ReadString();  }

      if (xtrReader.Name == FILE_UPLOAD_BUTTON) 
      { xtrReader.Read();  sFileUploadButton = xtrReader.ReadString();  }

      if (xtrReader.Name == FILE_UPLOAD_URL) 
      { xtrReader.Read();  sFileUploadUrl = xtrReader.ReadString();  }

      if (xtrReader.Name == POST_UPLOAD_SUCCESS_MESSAGE) 
      { xtrReader.Read();  sPostUploadSuccessMessage = xtrReader.ReadString();  }

      if (xtrReader.Name == RUN_UPLOAD_WIZARD_JAVASCRIPT) 
      { xtrReader.Read();  sRunUploadWizardJavaScript = xtrReader.ReadString(); }

      if (xtrReader.Name == FOLDER_VIEW_LINK) 
      { xtrReader.Read();  sFolderViewLink = xtrReader.ReadString();  }

      if (xtrReader.Name == DISTRIBUTION_LINK) 
      { xtrReader.Read();  sDistributionLink = xtrReader.ReadString();  }

      // Element and field names differ here: DownloadFromLink fills sDownloadFromLinkFilter, and
      // DownloadFmLink below fills sDownloadFmLinkFilter.
      if (xtrReader.Name == DOWNLOAD_FROM_LINK) 
      { xtrReader.Read();  sDownloadFromLinkFilter = xtrReader.ReadString();  }


      if (xtrReader.Name == DOWNLOAD_FM_LINK) 
      { xtrReader.Read();  sDownloadFmLinkFilter = xtrReader.ReadString();  }

      if (xtrReader.Name == AUDIT_FOLDER_LINK) 
      { xtrReader.Read();  sAuditFolderLink = xtrReader.ReadString();  }

      if (xtrReader.Name == REMIT_FOLDER_LINK) 
      { xtrReader.Read();  sRemitFolderLink = xtrReader.ReadString();  }

      if (xtrReader.Name == DOWNLOAD_LIST_FILTER) 
      { xtrReader.Read();  sDownloadListFilter = xtrReader.ReadString();  }

      if (xtrReader.Name == DOWNLOAD_FILE_LINK) 
      { xtrReader.Read();  sDownloadFileLink = xtrReader.ReadString();  }

      if (xtrReader.Name == SIGN_OUT_LINK) 
      { xtrReader.Read();  sSignOutLink = xtrReader.ReadString();  }
    }//  end ProcessXmlElement

  //------------------------------------------------------------
  //  Recognized XML Elements, User must supply these elements
  //  to locate user input fields and buttons in Internet 
  //  Explorer
  //------------------------------------------------------------

    public  string  sVersion                    = "0";

    /// <summary>
    /// The default directories end in a backslash. A value read from the file replaces the default
    /// exactly as written, so a path without the trailing backslash stays that way.
    /// </summary>
    public  string  sUploadDirectory            = "c:\\norrimex\\ecs\\EvraDex\\Upload\\";
    public  string  sDownloadDirectory          = "c:\\norrimex\\ecs\\EvraDex\\Download\\";

    /// <summary>
    /// Defaults for the site address parts, replaced only by the Url, Domain and Host elements.
    /// Nothing here combines them with the full URL fields below.
    /// </summary>
    public  string  sEvraDexUrl                  = "https://moveit.evradex.example/";
    public  string  sEvraDexDomain               = "evradex.example";
    public  string  sEvraDexHost                 = "moveit";
    public  string  sMainFormName               = "main";

    /// <summary>
    /// No field is validated after reading. An element written as an open tag and a close tag with
    /// nothing between them sets its field to an empty string, because ReadString returns empty
    /// when the reader lands on an end tag.
    /// </summary>
    public  string  sNotSignedOnTitle           = "LorlaLor and TalmeRio of Vermont";
    public  string  sUsernameEditBox            = "Username";
    public  string  sPasswordEditBox            = "Password";
    public  string  sSignOnFormName             = "form_signon";
    public  string  sInvalidSignOnMessage       = "Invalid username/password or not allowed to sign on from this location.";

    public string   sChangePasswordMessage      = "You are required to change your password now.";
    public string   sNewPasswordEditBox         = "passchange1";
    public string   sNewPasswordAgainEditBox    = "passchange2";
    public string   sChangePasswordButton       = "Change Password";
    public string   sChangePasswordForm         = "transaction";
    public string   sChangePasswordOkMessage    = "Changed password OK.";

    public string   sAccountOptionsLink         = "Account Options";
    //  Home
    public string   sReturnToHomePageLink       = "Home";

    /// <summary>
    /// These full URLs embed the site address independently of sEvraDexUrl.
    /// </summary>
    public  string  sAccountOptionsHomeUrl      = "https://moveit.evradex.example/human.aspx?Arg12=account";
    public  string  sWizardAccountOptionsUrl    = "https://moveit.evradex.example/human.aspx?Arg12=wizchangeactivex";
    public  string  sWizardInstallationUrl      = "https://moveit.evradex.example/human.aspx?arg12=wizinstallactivex&arg06=1&arg07=02E58850-DBD8-40d9-8897-1F9F9471023C&arg08=COM/MOVEitUploadWizard5.0.0.ocx&arg09=true";

    /// <summary>
    /// The file must supply each of these strings in full, including the javascript: prefix, since
    /// nothing here adds or checks it.
    /// </summary>
    public  string  sEnableWizardJavaScript     = @"javascript:EnableWizardActiveX(0)";
    public  string  sDisableWizardJavaScript    = @"javascript:DisableWizardActiveX(0)";
    public  string  sConfigureWizardJavaScript  = @"javascript:ConfigureWizardActiveX(0)"; 

    public string   sPickAFileForUploadMessage  = "Pick a file";
    public string   sFileUploadEditBox          = "Arg02";
    public string   sFileUploadButton           = "Upload This File"; 
    public string   sFileUploadUrl              = "https://moveit.evradex.example/MOVEitISAPI/MOVEitISAPI.dll?action=upload_nowiz"; 
    public string   sPostUploadSuccessMessage   = "Uploaded new file";
    public  string  sRunUploadWizardJavaScript  = "javascript:DoRunWizard(document.UpWiz)";

    public  string  sFolderViewLink             = "Folders";
    public  string  sDistributionLink           = "Distribution";
    public  string  sDownloadFromLinkFilter     = "From";
    public  string  sDownloadFmLinkFilter       = "Fm";

    public  string  sAuditFolderLink            = "Audit";
    public  string  sRemitFolderLink            = "835";

    /// <summary>
    /// sDownloadListFilter and sDownloadFileLink share the same default text but are filled from
    /// separate elements, so the file can set them to different values.
    /// </summary>
    public  string  sDownloadListFilter         = "Download";
    public  string  sDownloadFileLink           = "Download";

    /// <summary>
    /// This is the last recognized setting. Adding a new one takes three matching edits: a name
    /// constant, an if block in ProcessXmlElement, and a public field with its default.
    /// </summary>
    public  string  sSignOutLink                = "Sign Out";
    }//  end class WebScript
}//  end namespace WebEcs
