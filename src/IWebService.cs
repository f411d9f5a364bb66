using System;
using System.Linq;

using QBWebConnector.localhost;
using System.Windows.Forms;

namespace QBWebConnector {
    /// <summary>
    /// This interface defines the public properties and methods for the QBWC web services objects.
    /// </summary>
    public interface IWebService {
        /// <summary>
        /// Gets or sets the company file.
        /// </summary>
        /// <value>
        /// The company file.
        /// </value>
        String CompanyFile { get; set; }
        /// <summary>
        /// Gets or sets the update status.
        /// </summary>
        /// <value>
        /// The update status.
        /// </value>
        /// -1	Problems with the server. QBWC shows a red icon.
        /// 0	QBWC should run the Web service.
        /// 1-99	Indicates the Web service is indicating %1 percent complete.
        /// 100	The Web service indicates done updating.
        /// 
        /// If there is some error you want to indicate in the log and you also want to indicate 0 percent complete, specify -1.
        int UpdateStatus { get; set; }
        /// <summary>
        /// Gets or sets the date of creation.
        /// </summary>
        /// <value>
        /// The date of creation.
        /// </value>
        String DateOfCreation { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [dont remind version].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [dont remind version]; otherwise, <c>false</c>.
        /// </value>
        Boolean DontRemindVersion { get; set; }
        /// <summary>
        /// Version string asked for by the service; kept as text like the other settings rather
        /// than parsed here.
        /// </summary>
        String RequestedVersion { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [web service closed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [web service closed]; otherwise, <c>false</c>.
        /// </value>
        Boolean exitQBWC { get; set; }
        /// <summary>
        /// Gets the name of the application used to identify the web service and by QBWC.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        String AppName { get; }
        /// <summary>
        /// Gets the name of the application used to identify the web service and by QBWC.
        /// </summary>
        /// <value>
        /// The name of the application.
        /// </value>
        String AppDisplayName { get; }
        /// <summary>
        /// Gets the name of the application unique to QBWC and by WebServices.
        /// </summary>
        /// <value>
        /// The webservice name in use.
        /// </value>
        String AppUniqueName { get; }
        /// <summary>
        /// Gets or sets the application ID.
        /// </summary>
        /// <value>
        /// The application ID.
        /// </value>
        String AppID { get; set; }
        /// <summary>
        /// Gets or sets the error MSG.
        /// </summary>
        /// <value>
        /// The error MSG.
        /// </value>
        String ErrorMsg { get; set; }
        /// <summary>
        /// Gets or sets the application description.
        /// </summary>
        /// <value>
        /// The application description.
        /// </value>
        String AppDescription { get; set; }
        /// <summary>
        /// Gets or sets the application support.
        /// </summary>
        /// <value>
        /// The application support.
        /// </value>
        String AppSupport { get; set; }
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        String UserName { get; set; }
        /// <summary>
        /// Gets or sets the owner ID.
        /// </summary>
        /// <value>
        /// The owner ID.
        /// </value>
        String OwnerID { get; set; }
        /// <summary>
        /// Gets or sets the file ID.
        /// </summary>
        /// <value>
        /// The file ID.
        /// </value>
        String FileID { get; set; }
        /// <summary>
        /// Gets or sets the type of the qb.
        /// </summary>
        /// <value>
        /// The type of the qb.
        /// </value>
        String QBType { get; set; }
        /// <summary>
        /// Gets or sets the notify.
        /// </summary>
        /// <value>
        /// The notify.
        /// </value>
        String Notify { get; set; }
        /// <summary>
        /// Gets or sets the cert URL.
        /// </summary>
        /// <value>
        /// The cert URL.
        /// </value>
        String CertURL { get; set; }
        /// <summary>
        /// Gets or sets the personal data pref.
        /// </summary>
        /// <value>
        /// The personal data pref.
        /// </value>
        String PersonalDataPref { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is read only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        String IsReadOnly { get; set; }
        /// <summary>
        /// Gets or sets the unattended mode pref.
        /// </summary>
        /// <value>
        /// The unattended mode pref.
        /// </value>
        String UnattendedModePref { get; set; }
        /// <summary>
        /// Gets or sets the auth flags.
        /// </summary>
        /// <value>
        /// The auth flags.
        /// </value>
        String AuthFlags { get; set; }
        /// <summary>
        /// Gets or sets the enabled.
        /// </summary>
        /// <value>
        /// The enabled.
        /// </value>
        String Enabled { get; set; }
        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>
        /// The interval.
        /// </value>
        String Interval { get; set; }
        /// <summary>
        /// Gets or sets the default interval.
        /// </summary>
        /// <value>
        /// The default interval.
        /// </value>
        String DefaultInterval { get; set; }
        /// <summary>
        /// Gets or sets the minimum interval.
        /// </summary>
        /// <value>
        /// The minimum interval.
        /// </value>
        String MinInterval { get; set; }
        /// <summary>
        /// Gets or sets the last run.
        /// </summary>
        /// <value>
        /// The last run.
        /// </value>
        String LastRun { get; set; }
        /// <summary>
        /// Gets or sets the next run.
        /// </summary>
        /// <value>
        /// The next run.
        /// </value>
        String NextRun { get; set; }
        /// <summary>
        /// Gets or sets the seconds to wait.
        /// </summary>
        /// <value>
        /// The seconds to wait.
        /// </value>
        String SecondsToWait { get; set; }
        /// <summary>
        /// Gets or sets the SLR.
        /// </summary>
        /// <value>
        /// The SLR.
        /// </value>
        String Slr { get; set; }
        /// <summary>
        /// Gets or sets the LLR.
        /// </summary>
        /// <value>
        /// The LLR.
        /// </value>
        String Llr { get; set; }
        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        String Password { set; }
        /// <summary>
        /// Gets or sets a value indicating whether [update me immediately].
        /// </summary>
        /// <value>
        /// <c>true</c> if [update me immediately]; otherwise, <c>false</c>.
        /// </value>
        Boolean UpdateMe { get; set; }
        /// <summary>
        /// Gets the applications version. Provided via the assembly most current version attribute.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        String AppVersion { get; }
        /// <summary>
        /// Gets or sets the MSG severity.
        /// </summary>
        /// <value>
        /// The MSG severity, status level.
        /// </value>
        WSStatus.Level MsgSeverity { get; set; }
        /// <summary>
        /// Updates the web service settings in the QWC file using the interface UI supplied values.
        /// </summary>
        /// <param name="interactive">if set to <c>true</c>, interactive.</param>
        /// <returns>
        /// <c>true</c> if successful in all aspects of update; otherwise, <c>false</c>.
        /// All web services parameters supplied by the interface are received.
        /// </returns>
        Boolean update(Boolean interactive);
        /// <summary>
        /// Saves the web service values to the Quickbooks Web Connector Application Set QWC File.
        /// </summary>
        /// <returns>
        /// <c>true</c> if successful; otherwise, <c>false</c>.
        /// </returns>
        Boolean Save();
        /// <summary>
        /// Removes the web service values from the QWC file.
        /// </summary>
        /// <returns>
        /// <c>true</c> if successful; otherwise, <c>false</c>.
        /// </returns>
        Boolean Remove();
        /// <summary>
        /// Adds to QuickBooks instance the specified selected QBWC file.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the operation completes successfully; otherwise, <c>false</c>.
        /// </returns>
        Boolean AddToQuickBooks();
        /// <summary>
        /// Suspends sending the events.
        /// </summary>
        void SuspendEvents();
        /// <summary>
        /// Resumes the events.
        /// </summary>
        void ResumeEvents();
    }
}
