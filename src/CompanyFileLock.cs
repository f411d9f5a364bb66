/*
 * Coordinates exclusive use of a company file between machines by keeping a lock string in a data
 * extension field named "AppLock" on the company record, which it reads and writes through
 * session-manager requests. The constructor defines the field and seeds it as
 * "UNLOCKED:<machine>". lockFile checks the current value, writes "LOCKED:<machine>:<ticks>",
 * waits a second and reads the value back to confirm the write held. It then subscribes to a clock
 * that rewrites the value every minute, and IsLocked treats a foreign lock whose timestamp stays
 * unchanged past 90 s as stale. unlockFile detaches the clock and writes the unlocked value back.
 */
using System;
using System.Threading;

namespace QBWebConnector
{
    /* REQUIRES QBWCCommon.dll AND QBWCUtil.dll COMPONENTS AS INPUT */
    public class CompanyFileLock
    {
        /* BEGIN class fields */
        private string ownerID;
        /// <summary>
        /// Picks the XML handler from XMLHandlerFactory for every build and parse call.
        /// </summary>
        private string qbType;

        /// <summary>
        /// Written back on unlock and substituted when no lock value exists; it has two
        /// colon-separated fields, while a held lock has three, and only the held form carries the
        /// timestamp that IsLocked reads at index 2.
        /// </summary>
        private string unlockValue = LockStatus.UNLOCKED + ":" + System.Environment.MachineName;
        /// <summary>
        /// Session used for every request; the SessID setter may replace it before each lockFile
        /// call, but the query and unlock XML built in the constructor keep the qbXML version
        /// looked up for the first session.
        /// </summary>
        private string sessID;
        /// <summary>
        /// Last lock value this instance wrote, rebuilt with fresh ticks by each setLock.
        /// </summary>
        private string appLockValue;

        /// <summary>
        /// Sends every request and supplies the highest qbXML version available for a session.
        /// </summary>
        protected Interface.SessionManager.ISessionManager sm = SessionManager.GetSessionManager();

        /// <summary>
        /// The query and unlock texts are built once in the constructor, while the lock text is
        /// rebuilt on each setLock because its value carries a new timestamp.
        /// </summary>
        private string companyQueryRqXML;
        private string lockXML;
        private string unlockXML;

        /* variables for watching FIFO swim lane for NON-USE of company file for a period of time --for removal of stale locks */
        private bool recordTimestamp = true;
        /// <summary>
        /// Timestamp of a foreign lock at its first sighting, and the local tick time of that
        /// sighting; validAppLock compares against both.
        /// </summary>
        private string tempTimestamp;
        private long recordTime;

        /* variables for causing the swim lane to RE-SET the lock */
        private int TickCount;
        /// <summary>
        /// Kept so StartClock and StopClock can unsubscribe exactly the delegate this instance
        /// added.
        /// </summary>
        private ClockTickedHandler clockWatcher;



        /* END class fields */

        /* begin public enums */
        public enum LockStatus
        {
            /// <summary>
            /// Each description equals its member name, so text built with the enum's ToString
            /// matches text compared through its description.
            /// </summary>
            [System.ComponentModel.Description("LOCKED")] LOCKED = 0,
            [System.ComponentModel.Description("UNLOCKED")] UNLOCKED = 1
        }
        /* end public enums */

        /* begin public methods */
        public CompanyFileLock(string sessID, string ownerID, string qbType)
        {
            this.ownerID = ownerID;
            this.qbType = qbType;
            this.SessID = sessID;

            // The order matters: the AppLock field is defined first, then added with the unlocked
            // value. An add status outside the accepted codes throws out of the constructor, so no
            // instance is returned.
            this.companyQueryRqXML = Build_CompanyQueryRqXML();
            this.unlockXML = Build_UnlockXML();

            String dataExtDefAddRqXML = Build_DataExtDefAddRqXML();
            this.Send_DataExtDefAddRqXML(dataExtDefAddRqXML);

            String dataExtAddRqXML = Build_DataExtAddRqXML(this.unlockValue);
            String dataExtAddRsXML = Send_DataExtAddRqXML(dataExtAddRqXML);
            Int32 retStatusCode = this.Parse_DataExtAddRsXML(dataExtAddRsXML);

            // Only status 0 is logged; the other accepted codes pass without a log line.
            if (retStatusCode == 0)
            {
                log("initialize()", "Company file has been initialized with AppLock = " + this.unlockValue + " for ownerID = <" + this.ownerID + ">");
            }
        }

        public bool lockFile(string sessID)
        {
            // Every request made during this call uses the new session.
            this.SessID = sessID;

            // first, do not re-lock if the file is currently locked; false = "access is denied"
            if (IsLocked())
            {
                return false;
            }

            // second, try to set the lock to me
            if (!setLock())
            {
                return false;
            }

            // third, sleep to confirm the lock setting event takes some time
            Thread.Sleep(1000);

            // fourth, abort if someone else locked it while I tried to lock it
            if (!IsLockedByMe())
            {
                return false;
            }

            // fifth, start a clock to refresh the timestamp of the lock
            StartClock();

            return true;
        }
        public bool unlockFile() {
            // Ownership is checked before the clock is stopped, so a refusal leaves the refresh
            // running. Once stopped, the clock stays off even if the unlock write then fails.
            if (!IsLockedByMe())
            {
                return false;
            }

            this.StopClock();

            return unsetLock();
        }
        public string getLock()
        {
            // Each call is a full company query round trip; IsLocked can make two, because it may
            // also call IsLockedByMe.
            String companyQueryRsXML = Send_CompanyQueryRqXML();

            String AppLockValue = Parse_CompanyQueryRsXML(companyQueryRsXML);

            // if the CompanyQueryRs does not contain the <DataExtRet> element, AppLockValue = null. So, we set it to unlocked.
            if (AppLockValue == null)
            {
                AppLockValue = this.unlockValue;
            }

            log("getLock()", "Got Lock = " + AppLockValue);

            return AppLockValue;
        }
        /* END public methods */

        /* BEGIN private methods */

        private void log(string method, string text)
        {
            Logger.getLogger().log(this.ToString() + "." + method, text);
        }

        private bool IsLocked()
        {
            // The result depends on earlier calls, because this method updates the stale-tracking
            // fields: it returns false for an unlocked value or a stale foreign lock, and true
            // otherwise.
            string lockValue = getLock();

            if (lockValue == null)
            {
                log("IsLocked()", "Lock is null. Returning false.");
                return false;
            }

            string[] arrLock = lockValue.Split(':');

            if (arrLock[0].Equals(UtilityManager.GetDescription(LockStatus.UNLOCKED)))
            {
                log("IsLocked()", "Lock = UNLOCKED. Returning false.");
                this.recordTimestamp = true;
                return false;
            }

            // Stale detection: the first sighting of a foreign lock records its timestamp and the
            // local time, and honours the lock. Later calls treat it as stale only once its
            // timestamp has stayed the same for longer than validAppLock's window.
            if (this.recordTimestamp)
            {
                this.tempTimestamp = arrLock[2];
                this.recordTime = DateTime.Now.Ticks;

                // Because recordTime was just set, validAppLock below answers from inside its
                // window, so this machine's own lock also makes IsLocked return true.
                if (IsLockedByMe())
                {
                    log("IsLocked()", "Lock = LOCKED. Generally, first time it is honored, but it was locked by me. So, skipping to stale-check.");
                }
                else
                {
                    this.recordTimestamp = false;

                    log("IsLocked()", "Lock = LOCKED. First time it is honored if it is locked by someone other than me. So, returning true.");
                    return true;
                }
            }

            // Example: a foreign lock with timestamp T first seen at local time t0 returns true
            // above. A call at t0+30 s returns true from the window. At t0+100 s it returns false
            // if the value still ends in T, or true if the owner has refreshed it since.
            if (validAppLock(arrLock[2]))
            {
                log("IsLocked()", "Lock =LOCKED is valid. Returning true.");
                return true;
            }

            log("IsLocked()", "Lock =LOCKED is stale. Returning false.");
            // Re-arms recording so the next foreign lock seen counts as a first sighting.
            this.recordTimestamp = true;
            return false;
        }
        private bool IsLockedByMe()
        {
            string lockValue = this.getLock();
            if (lockValue == null)
            {
                return false;
            }

            string[] arrLock = lockValue.Split(':');

            // Only the machine-name field is compared, so any instance on the same machine counts
            // as the owner.
            if (arrLock[1] == System.Environment.MachineName)
            {
                return true;
            }

            // A foreign value re-arms recording; IsLocked clears the flag again right after this
            // call when it honors a first sighting.
            this.recordTimestamp = true;
            return false;
        }
        private void initializeLock()
        {
            // The tick field is what other instances watch to tell a live lock from a stale one.
            appLockValue = CompanyFileLock.LockStatus.LOCKED + ":" + System.Environment.MachineName + ":" + UtilityManager.getTicksForAppLock().ToString();

            lockXML = Build_DataExtModRqXML(appLockValue);
        }

        private bool setLock()
        {
            initializeLock();

            try
            {
                // Parse_DataExtModRsXML throws on any non-zero status, so a rejected write reaches
                // the catch and returns false just as a transport failure does.
                String dataExtModRsXML = Send_DataExtModRqXML(this.lockXML);
                Parse_DataExtModRsXML(dataExtModRsXML);

                log("setLock()", "Lock has been set to value = <" + this.appLockValue + "> in QuickBooks for ownerID = <" + this.ownerID + ">");
                return true;
            }
            catch (Exception exc)
            {
                log("setLock()", QBWCCommon.MM.GetMessage(QBWCCommon.MM.ErrorCodes.QBWC1079_ERROR_MODIFYING_APPLOCK_IN_QB) + "\r\nReason: " + exc.Message);
                global::Logger.QBWCLogger.Instance.LogError(1079, QBWCCommon.MM.GetMessage(QBWCCommon.MM.ErrorCodes.QBWC1079_ERROR_MODIFYING_APPLOCK_IN_QB) + "\r\nReason: " + exc, "setLock", @"c:\QBWC_syncfusion\QBWebConnector\image\tools\QBWebConnector\QBWebConnector\CompanyFileLock.cs", 190);

                return false;
            }
        }

        private bool unsetLock()
        {
            try
            {
                String dataExtModRsXML = Send_DataExtModRqXML(this.unlockXML);
                Parse_DataExtModRsXML(dataExtModRsXML);

                log("unsetLock()", "Company file has been unlocked for ownerID = <" + this.ownerID + ">"); 
                return true;
            }
            catch (Exception exc)
            {
                global::Logger.QBWCLogger.Instance.LogError(1079, "Error unsetLock QBWC1079_ERROR_MODIFYING_APPLOCK_IN_QB: \n" + exc, "unsetLock", @"c:\QBWC_syncfusion\QBWebConnector\image\tools\QBWebConnector\QBWebConnector\CompanyFileLock.cs", 205);

                log("unsetLock()", QBWCCommon.MM.GetMessage(QBWCCommon.MM.ErrorCodes.QBWC1079_ERROR_MODIFYING_APPLOCK_IN_QB) + "\r\nReason: " + exc.Message);
                return false;
            }
        }

        private bool validAppLock(string timestamp)
        {
            // The window is 90000 ms (90 s), longer than the minute between the owner's
            // refreshes, so a live lock always shows a new timestamp once the window is past.
            if ((System.DateTime.Now.Ticks - this.recordTime) < 90000 * TimeSpan.TicksPerMillisecond)
            {
                return true;
            }
            else if (timestamp == this.tempTimestamp)
            {
                return false;
            }

            // A changed timestamp means the owner is refreshing. recordTime and tempTimestamp are
            // not reset here, so later calls keep comparing against the first timestamp.
            return true;
        }

        private string Build_UnlockXML() {
            return Build_DataExtModRqXML(this.unlockValue);
        }
        private string Build_CompanyQueryRqXML() {
            // Each build looks up the highest qbXML version for the session held at that moment.
            string qbXMLVersion = sm.GetMaxQBXMLVersion(sessID);
            IXMLHandler hnd = XMLHandlerFactory.GetHandler(qbType);

            return hnd.BuildCompanyQueryRqXML(qbXMLVersion, ownerID);
        }
        private string Build_DataExtModRqXML(string AppLockValue)
        {
            string qbXMLVersion = sm.GetMaxQBXMLVersion(sessID);
            IXMLHandler hnd = XMLHandlerFactory.GetHandler(qbType);

            return hnd.BuildDataExtModRqXML(qbXMLVersion, ownerID, "AppLock", AppLockValue);
        }
        private string Build_DataExtAddRqXML(string AppLockValue)
        {
            string qbXMLVersion = sm.GetMaxQBXMLVersion(sessID);
            IXMLHandler hnd = XMLHandlerFactory.GetHandler(qbType);

            return hnd.BuildDataExtAddRqXML(qbXMLVersion, ownerID, "AppLock", AppLockValue);
        }
        private string Build_DataExtDefAddRqXML()
        {
            string qbXMLVersion = sm.GetMaxQBXMLVersion(sessID);
            IXMLHandler hnd = XMLHandlerFactory.GetHandler(qbType);

            return hnd.BuildDataExtDefAddRqXML(qbXMLVersion, ownerID, "AppLock");
        }
        private string Send_CompanyQueryRqXML()
        {
            log("Send_CompanyQueryRqXML()", this.companyQueryRqXML);

            string response = sm.ProcessRequest(sessID, this.companyQueryRqXML);

            log("Send_CompanyQueryRqXML()", response);

            return response;
        }
        private string Send_DataExtModRqXML(string dataExtModRqXML)
        {
            log("Send_DataExtModRqXML()", dataExtModRqXML);

            String response = sm.ProcessRequest(this.sessID, dataExtModRqXML);

            log("Send_DataExtModRqXML()", response);

            return response;
        }
        private string Send_DataExtAddRqXML(string dataExtAddRqXML)
        {
            log("Send_DataExtAddRqXML()", dataExtAddRqXML);

            String response = sm.ProcessRequest(this.sessID, dataExtAddRqXML);
           
            log("Send_DataExtAddRqXML()", response);

            return response;
        }
        private string Send_DataExtDefAddRqXML(string dataExtDefAddRqXML)
        {
            log("Send_DataExtDefAddRqXML()", dataExtDefAddRqXML);

            string response = sm.ProcessRequest(sessID, dataExtDefAddRqXML);

            log("Send_DataExtDefAddRqXML()", response);

            return response;
        }
        private string Parse_CompanyQueryRsXML(string response)
        {
            IXMLHandler hnd = XMLHandlerFactory.GetHandler(qbType);

            // Yields the AppLock value stored for ownerID.
            return hnd.ParseCompanyQueryRsXMLGetDExt(response, ownerID, "AppLock");
        }
        private int Parse_DataExtModRsXML(string response)
        {
            String statusSeverity = null;
            String statusMessage = null;

            IXMLHandler hnd = XMLHandlerFactory.GetHandler(qbType);
            // Whenever this method returns, the value is 0; any other status becomes an exception
            // for setLock or unsetLock to catch.
            Int32 statusCode = hnd.ParseDataExtModRsXMLGetStatusCode(response, ref statusSeverity, ref statusMessage);

            if (statusCode != 0)
                throw new Exception("Error setting lock in QuickBooks. StatusCode=" + statusCode + ". Status message: " + statusMessage);

            return statusCode;
        }
        private int Parse_DataExtAddRsXML(string response)
        {
            String statusSeverity = null;
            String statusMessage = null;

            IXMLHandler hnd = XMLHandlerFactory.GetHandler(qbType);
            Int32 statusCode = hnd.ParseDataExtAddRsXMLGetStatusCode(response, ref statusSeverity, ref statusMessage);

            // Besides 0, two further status codes are accepted so that construction continues; any
            // other code throws.
            if (statusCode == 0 || statusCode == 3180 || statusCode == 20036)
                return statusCode;

            throw new Exception("Error initializing lock in QuickBooks. StatusCode=" + statusCode + ". Status message: " + statusMessage);
        }

        private void show(string textToDisplay)
        {
            QBWCCommon.MM.ShowInformation(textToDisplay, QBWCCommon.MM.Buttons.BUTTON_OK, QBWCCommon.MM.Icons.INFORMATION);
        }
        private void OnClockTicked(object sender, ClockTick args)
        {
            TickCount++;

            // The clock ticks once a second, so the lock is refreshed every 60 s. The setLock
            // result is ignored, so a failed refresh is next tried a minute later.
            if (TickCount >= 60)
            {
                TickCount = 0;
                setLock();
            }
        }
        /* END private methods */

        /* BEGIN clock methods */
        private void StartClock()
        {
            // StopClock removes only the handler stored here, so an earlier one is removed
            // before a second lockFile stores its own.
            TickCount = 0;
            EventManager.ClockTicked -= clockWatcher;
            clockWatcher = new ClockTickedHandler(this.OnClockTicked);
            EventManager.ClockTicked += clockWatcher;
        }
        private void StopClock()
        {
            EventManager.ClockTicked -= clockWatcher;
        }
        /* END clock methods */

        public string SessID
        {
            set
            {
                // Write-only; the build and send methods read the field directly.
                this.sessID = value;
            }
        }

    }
}
