/*
 * Drives the periodic updates of registered web-service applications: on each clock tick it reads
 * the schedule rows from the registry, starts an update for each application whose next-run second
 * has passed, and reports how long to sleep until the earliest remaining one. Schedule values live
 * on each IWebService as strings of seconds since the UtilityManager epoch, and changes are
 * reported to the interface through EventManager events. A scheduled update subscribes
 * OnTotalProgressChanged before calling WebServiceManager.Update, and that handler unsubscribes
 * itself once progress reaches 100 and a last-updated service is known. The other public methods
 * convert between minutes shown to the user and stored seconds, enforce a service's minimum
 * interval, and place one-time holds on the next run.
 */
using System;
using System.Windows.Forms;
using Interface.SessionManager;
using System.Data;
using System.Data.Odbc;
using Microsoft.Win32;
using QBWC.Common;

namespace QBWebConnector
{
  public class ScheduleManager
  {

    /// <summary>
    /// Source of the schedule table: rows of application name (column 0) and next-run seconds
    /// (column 1) read from the registry, with the row count held in row 0, column 1.
    /// </summary>
    private RegistryManager rm = new RegistryManager();
    /// <summary>
    /// Passed in by the caller and may be null; UpdateThisScheduledApp creates one before its first
    /// password lookup in that case.
    /// </summary>
    private PasswordManager pwMgr;
    /// <summary>
    /// Looks up each application's IWebService settings by name, and also exposes the last updated
    /// service and whether it succeeded, which OnTotalProgressChanged reads.
    /// </summary>
    private WebServiceManager wm;

    /// <summary>
    /// The scheduler the program made; update sessions report the service's wait and minimum
    /// interval to it.
    /// </summary>
    public static ScheduleManager Current { get; private set; }

    /// <summary>
    /// Registers itself as Current and starts listening to EventManager.ClockTicked, so from here
    /// on each tick can drive runScheduler.
    /// </summary>
    public ScheduleManager(PasswordManager pm)
    {
      Current = this;
      this.pwMgr = pm;
      this.wm = new WebServiceManager(this.pwMgr);
      EventManager.ClockTicked += new ClockTickedHandler(Scheduler_Tick);
    }

    /// <summary>
    /// Status text with no application name attached.
    /// </summary>
    public void lblstatusChanged(string text)
    {
      EventManager.OnStatusChanged(this, "", text);
    }

    public void OnStatusChanged(string AppName, WSStatus.Level severity,string shortResult,string longResult)
    {
      EventManager.OnStatusChanged(this, AppName, shortResult, longResult,severity);
    }

    public void notify(string AppName,string msg)
    {
		EventManager.OnStatusChanged(this, AppName, msg, null, WSStatus.Level.Info);
    }

    /// <summary>
    /// Forwards the last-run, last-result and next-run texts for one application at Done level,
    /// with an empty string in the slot before the next run.
    /// </summary>
    public void setStatus(string appName, string strLastRun, string strLastResult,string strNextRun)
    {
		EventManager.OnStatusChanged(this, appName, strLastRun, strLastResult, "", strNextRun, WSStatus.Level.Done);

    }

    public void setEveryMinInUI(string appName, int interval)
    {
      EventManager.OnIntervalChanged(this, appName, interval);
    }

    public void setNextWakeupTime(int seconds)
    {
      EventManager.OnNextWakeupTimeChanged(this, seconds);
    }

    /// <summary>
    /// Writes only values that are zero or more; pass -1 for any field that must keep its stored
    /// value. Values are stored as decimal strings. Returns false, changing nothing, when no
    /// service has that name.
    /// </summary>
    public bool SetScheduleData(string AppName, int defaultInterval, int interval, int secondsToWait, int lastrun, int nextrun)
    {
      IWebService ws = wm.GetWS(AppName);
      if (ws == null) return false;
      if (defaultInterval >= 0) ws.DefaultInterval = defaultInterval.ToString();
      if (interval >= 0) ws.Interval = interval.ToString();
      if(secondsToWait >= 0) ws.SecondsToWait = secondsToWait.ToString();
      if(lastrun >= 0) ws.LastRun = lastrun.ToString();
      if (nextrun >= 0) ws.NextRun = nextrun.ToString();
      return true;
    }

    /// <summary>
    /// Both results are seconds since the UtilityManager epoch: lastRun is now and nextRun is now
    /// plus interval, e.g. now 1000 and interval 3600 give 1000 and 4600.
    /// </summary>
    public void CalculateLastAndNextRunInt(int interval, ref int lastRun, ref int nextRun){
      lastRun = UtilityManager.secondSinceEpoc(DateTime.Now);
      nextRun = lastRun + interval;
    }

    /// <summary>
    /// A zero or negative value means never run and yields an empty string; otherwise the seconds
    /// are added to the epoch and formatted with DateTime.ToString in the current culture.
    /// </summary>
    public string CalculateLastRunString(int lastRun){
      string lastRunString = "";
      if(lastRun>0)
      {
        lastRunString = UtilityManager.Epoch.AddSeconds(lastRun).ToString();
      }
      return lastRunString;
    }

    /// <summary>
    /// Same rule as CalculateLastRunString: a non-positive value gives empty text.
    /// </summary>
    public string CalculateNextRunString(int nextRun)
    {
      string nextRunString = "";
      if (nextRun > 0)
      {
        nextRunString = UtilityManager.Epoch.AddSeconds(nextRun).ToString();
      }
      return nextRunString;
    }

    /// <summary>
    /// Pushes one application's next run secondsToWait seconds ahead of now. A service whose
    /// Enabled value was never set is also marked disabled and given 3600 seconds as default and
    /// interval; otherwise those two stay as stored (-1). SetNextRunTime then consumes the stored
    /// wait, so a wait of 600 makes the next run now + 600 and resets the wait to 0.
    /// </summary>
    public void placeHoldOnScheduledUpdate(string AppName, int secondsToWait)
    {
      int lastrun = 0, nextrun = 0;
      CalculateLastAndNextRunInt(secondsToWait, ref lastrun, ref nextrun);

      IWebService ws = wm.GetWS(AppName);

      int defaultInterval = -1;
      if(ws.Enabled == null)
      {
        ws.Enabled = "false";
        defaultInterval = 3600;
      }

      SetScheduleData(AppName, defaultInterval, defaultInterval, secondsToWait, lastrun, nextrun);

      SetNextRunTime(AppName);
    }

    // check if the application has specified a limit on the interval that it allows
    public void validateRunEveryNSeconds(string AppName, bool interactive)
    {
      IWebService ws = wm.GetWS(AppName);
      if(ws == null) return;

      // A value of zero or less for either the minimum or the interval means there is nothing to
      // check; Convert.ToInt32 also yields 0 for a null string.
      int minInterval = Convert.ToInt32(ws.MinInterval);
      if (minInterval <= 0) return;
      int interval = Convert.ToInt32(ws.Interval);
      if (interval <= 0) return;

      // Clamps upward only: with a minimum of 900 and an interval of 300 the stored interval
      // becomes 900, the interface is told and the change is logged; the warning box appears only
      // when interactive is true.
      if(interval < minInterval)
      {
        if (interactive)
        {
          string msg = "The application '" + AppName + "' does not allow update interval less than every " + minInterval.ToString() + " seconds.\r\nInterval is set to lowest allowable value.";
          MM.ShowWarning(msg, MM.Buttons.OK, MM.Icons.Stop);
        }
        ws.Interval = minInterval.ToString();

        setEveryMinInUI(AppName, minInterval);
        Logger.getLogger().log("The application '" + AppName + "' does not allow update interval less than every " + minInterval.ToString() + " seconds. Interval is set to lowest allowable value.");
        lblstatusChanged("Interval is set to lowest allowable value set by this application = " + minInterval.ToString() + " seconds.");

        
      }
    }
    
    /// <summary>
    /// Schedules a first run one hour from now, storing 3600 as both default interval and interval;
    /// -1 leaves any stored wait untouched.
    /// </summary>
    public void setDefaultScheduling(string appName) {

      int interval = 60 * 60;
      int lastrun = 0, nextrun = 0;
      CalculateLastAndNextRunInt(interval, ref lastrun, ref nextrun);

		// set both default interval and interval
      SetScheduleData(appName, interval, interval, -1, lastrun, nextrun);

    }

    /// <summary>
    /// Fills all four outputs even when the application is unknown: empty interval and times, and a
    /// last result that is always "Ready". Times become dates only when the stored next run is
    /// above zero; otherwise the raw stored strings are returned.
    /// </summary>
    public void GetScheduleData(string appName, ref string strInterval, ref string strLastRun, ref string strLastResult,ref string strNextRun)
    {
      IWebService ws = wm.GetWS(appName);
      strLastRun = "";
      strNextRun = "";
      strInterval = "";
      strLastResult = "Ready";
      if (ws == null) return;
      strInterval = ws.Interval; 
      strLastRun  = ws.LastRun;
      strNextRun =  ws.NextRun;
      if(Convert.ToDouble(strNextRun)>0)
      {
        // convert the datetime
        strLastRun =  CalculateLastRunString(Convert.ToInt32(strLastRun));
        strNextRun = CalculateNextRunString(Convert.ToInt32(strNextRun));
        
      }
      
    }

    /// <summary>
    /// Only asks WebServiceManager to save every service's settings.
    /// </summary>
    public void TransferFromIntervalToIntervalInSeconds()
    {
      wm.SaveAll();


    }

    /// <summary>
    /// Turns the user's interval text into seconds: empty gives -1, "Real Time" in any letter case
    /// gives the service's minimum interval (0 if the service is unknown), and anything else is
    /// read as minutes, so "15" gives 900.
    /// </summary>
    public int getActualInterval(string appName, string strInterval)
    {
      int interval = 0;
      if (strInterval == "") return -1;
      if (strInterval.ToUpper().Equals("REAL TIME"))
      {
        //get the minimim interval

        IWebService ws = wm.GetWS(appName);
        if (ws != null)
          interval = Convert.ToInt32(ws.MinInterval);
      }
      else
      {
        // convert minutes to seconds
        interval = Convert.ToInt32(strInterval) * 60;
      }
      return interval;
    }

    /// <summary>
    /// Reverse of getActualInterval for display: seconds are divided by 60 with integer division,
    /// so "90" shows as "1" and anything under 60 seconds, including 0, shows as "Real Time".
    /// </summary>
    public string intervalToShow(string strInterval)
    {
      string ret = null;
      int actInt = Convert.ToInt32(strInterval);
      actInt = actInt / 60;
      if (actInt < 1)
      {
        ret = "Real Time";
      }
      else
      {
        ret = Convert.ToString(actInt);
      }
      return ret;
    }

    public void runScheduler()
    {
		// fetching periodical web services based upon next to run time in seconds.
		string[,] webserviceinfo = GetWSListSortedByNextRun();
		// Rows are sorted by ascending next run, so the first row still in the future ends the
		// loop; each earlier row is updated and then rescheduled from now.
		for (int i = 1; i <= Convert.ToInt32(webserviceinfo[0, 1].ToString()); i++)
		{
			if (webserviceinfo.GetValue(i, 0) != null)
			{
				if (Convert.ToInt32(webserviceinfo.GetValue(i, 1)) > UtilityManager.secondSinceEpoc(DateTime.Now)) break;

				UpdateThisScheduledApp(webserviceinfo[i, 0].ToString());
				SetNextRunTime(webserviceinfo[i, 0].ToString());
			}
		}

		// calculate the necessary interval before the next web service needs to be run.
		webserviceinfo = rm.getSchedDataFromRegistryToArray();
		bool anyScheduled = false;
		for (int i = 1; i <= Convert.ToInt32(webserviceinfo[0, 1].ToString()); i++)
		{
			if (webserviceinfo.GetValue(i, 0) != null)
			{
				anyScheduled = true;
				break;
			}
		}
		// The wake-up delay is the earliest next run minus now, e.g. next run 5000 and now 4700
		// give 300 seconds; nothing is reported when no row has a name.
		if (anyScheduled)
		{
			// sort by next run time
			webserviceinfo = SortArrayAscByNextRun(webserviceinfo);

			// fetch the earliest time
			int nextrun = Convert.ToInt32(webserviceinfo[1, 1]);
			int now = UtilityManager.secondSinceEpoc(DateTime.Now);
			int wakeupTime = nextrun - now;

			// set the wakeup time
			setNextWakeupTime(wakeupTime);
		}
	}

    /// <summary>
    /// Skips the whole pass when the registry reports no scheduled application.
    /// </summary>
    void Scheduler_Tick(object sender, EventArgs e)
    {
		if (rm.anyAppScheduled())
		{
			runScheduler();
		}
    }

    /// <summary>
    /// Acts only on the final report (progress 100 or more). The handler removes itself only when a
    /// last-updated service is known, so a final report without one leaves it subscribed.
    /// </summary>
    public void OnTotalProgressChanged(object sender, WSProgress args)
    {
		if (args.Progress >= 100)
		{
			// create status messages
			if (wm.LastUpdateWS != null)
			{
				IWebService lastUpdateWS = wm.LastUpdateWS;
				// if success
				if (wm.LastUpdateSuccess)
				{

					int interval = Convert.ToInt32(lastUpdateWS.Interval);
					int now = UtilityManager.secondSinceEpoc(DateTime.Now);
					int secondsToWait = lastUpdateWS.SecondsToWait == null ? 0 : Convert.ToInt32(lastUpdateWS.SecondsToWait);
					// Next update shown in the message: the interval from now unless a positive
					// wait is longer, e.g. interval 3600 with wait 7200 gives now + 7200, while
					// wait 600 gives now + 3600. Only the message uses this value; nothing is
					// stored here.
					int nextrun = secondsToWait <= 0 ? now + interval : secondsToWait > interval ? now + secondsToWait : now + interval;

					string nextrunDate = CalculateNextRunString(nextrun);

					string msg = DateTime.Now.ToString() + " - Application '" + lastUpdateWS.AppName + "' has just exchanged data with QuickBooks successfully.  Next update at " + nextrunDate;

					lblstatusChanged(msg);
					notify(lastUpdateWS.AppName, msg);
					Logger.getLogger().log("UpdateThisScheduledApp()", msg);




				}
				// error
				else
				{
					string error = MM.GetMessage(MM.ErrorCodes.UpdateError);
					notify(lastUpdateWS.AppName, error);
					Logger.getLogger().log("UpdateThisScheduledApp()", error);
					lblstatusChanged("Update session with application '" + lastUpdateWS.AppName + "' has ended.");
				}

				EventManager.TotalProgressChanged -= OnTotalProgressChanged;
			}
		}
    }

    /// <summary>
    /// Starts one unattended update: the service must exist and a password must be obtainable
    /// without prompting; otherwise the failure is logged and shown, and no update starts.
    /// </summary>
    private void UpdateThisScheduledApp(string wsName)
    {
      IWebService ws = wm.GetWS(wsName);
      if(ws == null)
      {
        string msg = MM.GetMessage(MM.ErrorCodes.NoWSWhileUpScheduled);
        // Event-log codes for scheduler errors are the message code offset by 1000.
        global::Logger.QBWCLogger.Instance.LogError(1000 + (int)MM.ErrorCodes.NoWSWhileUpScheduled, msg);
        notify(wsName, msg);
        Logger.getLogger().log("UpdateThisScheduledApp()", msg);
        return;
      }

      Logger.getLogger().log("UpdateThisScheduledApp()", "Password management - Started");
      if (pwMgr == null)
      {

        pwMgr = new PasswordManager("QBWebConnector", "2.2");
      }
		
      string password = null;
      try
      {
        // try to get password without any prompt and any exception
        password = pwMgr.getPassword(wsName, false);
      }
      catch (Exception e)
      {

        // A failed lookup is reported but not rethrown; password stays null and is treated below
        // as missing.
        notify(wsName, e.Message);
        lblstatusChanged(e.Message);
      }
      bool pw_ok = (password != null && password != "");
      if(!pw_ok)
      {
        string msg = MM.GetMessage(MM.ErrorCodes.PasswordRequired, wsName);
        global::Logger.QBWCLogger.Instance.LogError(1000 + (int)MM.ErrorCodes.PasswordRequired, msg);
        notify(wsName, msg);
        Logger.getLogger().log("UpdateThisScheduledApp()", msg);
        OnStatusChanged(wsName, WSStatus.Level.Done, "Password required",msg);

      }
      Logger.getLogger().log("UpdateThisScheduledApp()", "Password management - Ended");
      if(pw_ok)
      {
        Logger.getLogger().log("UpdateThisScheduledApp()", "Performing SCHEDULED UPDATE for application = " + wsName);

        
        // Subscribing before the update starts lets its final progress report reach
        // OnTotalProgressChanged, which then unsubscribes.
        EventManager.TotalProgressChanged += OnTotalProgressChanged;
        // don't warn interactively, but leave messages in the log.
        wm.Update(wsName, false);
      }
    }

	/// <summary>
	/// Reschedules from now: a positive stored wait wins over the interval, e.g. wait 120 with
	/// interval 3600 gives now + 120, and the wait is then reset to "0" so it applies only once;
	/// later runs use now + interval. Last run becomes now, and the interface receives both dates
	/// plus the service's Slr value as last result.
	/// </summary>
	private void SetNextRunTime(string wsName)
	{
		IWebService ws = wm.GetWS(wsName);
		if (ws == null) return;

		// calculate last run and next run
		int interval = Convert.ToInt32(ws.Interval);
		setEveryMinInUI(wsName, interval);

		int now = UtilityManager.secondSinceEpoc(DateTime.Now);
		int secondsToWait = ws.SecondsToWait == null ? 0 : Convert.ToInt32(ws.SecondsToWait);
		int nextrun = secondsToWait <= 0 ? now + interval : now + secondsToWait;

		ws.SecondsToWait = "0";
		ws.LastRun = now.ToString();
		ws.NextRun = nextrun.ToString();

		string lastrunDate = CalculateLastRunString(now);
		string nextrunDate = CalculateNextRunString(nextrun);
		string lastresult = ws.Slr;

		setStatus(wsName, lastrunDate, lastresult, nextrunDate);
	}

	/// <summary>
	/// Reads the registry schedule and returns it sorted by next run.
	/// </summary>
	private string[,] GetWSListSortedByNextRun()
	{
		string[,] webservice = rm.getSchedDataFromRegistryToArray();
		webservice = SortArrayAscByNextRun(webservice);
		return webservice;
	}

	// sort a string array by next run time
	private string[,] SortArrayAscByNextRun(string[,] myArray)
	{
		// Row 0 is a header holding the row count; rows 1..n are bubble-sorted by column 1 as
		// integers, swapping name and next run together, e.g. [A,300],[B,100] becomes
		// [B,100],[A,300]. The array is sorted in place and also returned.
		int n = Convert.ToInt32(myArray[0, 1].ToString());
		for (int j = n; j >= 0; j--)
		{
			for (int i = 2; i <= j; i++)
			{
				if (Convert.ToInt32(myArray[i-1, 1]) > Convert.ToInt32(myArray[i, 1]))
				{
					// Swap
					long nextRun = Convert.ToInt32(myArray[i-1, 1]);
					string name = myArray[i-1, 0].ToString();
					myArray[i-1, 1] = myArray[i, 1];
					myArray[i-1, 0] = myArray[i, 0];
					myArray[i, 1] = nextRun.ToString();
					myArray[i, 0] = name;

				}
			}
		}
		return myArray;
	}
  }
}
