/*
 * Runs an APL workspace as a Windows service and installs that service. At install time, settings
 * read from service.ini in the current directory give the service name, workspace, options and
 * event log. The name and log are stored in the installer state, Workspace and Options go into the
 * service's registry key, and the quoted name is appended to ImagePath. When the service runs, it
 * takes its name from the first command-line argument and reads the registry values back. OnStart
 * merges the start arguments with the split Options, loads the workspace into a new Shim and
 * forwards the start to it. Stop, pause and continue are also forwarded to Shim, and any text Shim
 * returns is written to the event log.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Text;

namespace AplService
{
  //==========================
  // Service Class
  //==========================
  public class Service : System.ServiceProcess.ServiceBase
  {
    string Name;
    string Workspace;
    string Options;
    Shim Shim;

    public void GetRegSettings()
    {
      string[] args = Environment.GetCommandLineArgs();
      // Index 0 is the executable path; index 1 is the service name that Install appended to
      // ImagePath.
      Name = args[1];
      RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + Name);
      Workspace = (string)regkey.GetValue("Workspace");
      if(!Path.IsPathRooted(Workspace))
        Workspace = Path.GetDirectoryName(args[0]) + @"\" + Workspace;
      Options = (string)regkey.GetValue("Options");
      regkey.Close();
    }

    public Service() : base()
    {
      // Must run before ServiceName is set, because the name is only known after reading the
      // command line.
      GetRegSettings();

      ServiceName = Name;
      CanHandlePowerEvent = false;
      CanPauseAndContinue = true;
      CanShutdown = false;
      CanStop = true;
      AutoLog = false;
    }

    protected override void OnStart(string[] args)
    {
      try
      {
        if(args == null) args = new string[0];
        // Start parameters come first and the registry Options follow them.
        args = Join(args, SplitOptions(Options));

        Shim = new Shim();

        if(!File.Exists(Workspace))
          throw new FileNotFoundException("Can not find the workspace: " + Workspace);

        Shim.LoadWorkspace(Workspace);
        LogMessage(Shim.OnStart(args));
      }
      catch(Exception e)
      {
        LogMessage(e.Message, EventLogEntryType.Error);
        // Rethrowing after logging lets the service manager see the start as failed.
        throw;
      }
    }

    /// <summary>
    /// Drops empty strings from a but keeps every entry of b, casting each one to string.
    /// </summary>
    protected string[] Join(string[] a, ArrayList b)
    {
      ArrayList arr = new ArrayList();

      for(int i=0; i < a.Length; i++)
      {
        if(a[i] != "")
          arr.Add(a[i]);
      }

      arr.AddRange(b);

      string[] ret = new string[arr.Count];

      for(int i=0; i < ret.Length; i++)
        ret[i] = (string)arr[i];

      return ret;
    }

    /// <summary>
    /// Splits a string containing APL command line arguments
    /// into an array of strings 
    /// </summary>
    protected ArrayList SplitOptions(string options)
    {
      ArrayList result = new ArrayList();
      int i = 0;
      bool has = false;
      bool quote = false;

      // Tokens are split on spaces, and a double quote keeps spaces inside the token, with the
      // quotes kept in it. For example, -x "a b" c yields -x, "a b" and c. Runs of spaces produce
      // no empty tokens, and an empty string yields an empty list.
      for(int j = 0; j < options.Length; j++)
      {
        char c = options[j];

        if(has)
        {
          if(quote)
          {
            if(c == '\"')
              quote = false;
          }
          else if(c == '\"')
          {
            quote = true;
          }
          else if(c == ' ')
          {
            result.Add(options.Substring(i, j -i));
            // i points at the separating space here, but it is reset to the next token's first
            // character before being used again.
            i = j;
            has = false;
          }
        }
        else
        {
          i = j;
          if(c != ' ')
          {
            has = true;
            if(c == '\"')
              quote = true;
          }
        }
      }

      if(has)
        result.Add(options.Substring(i));

      return result;
    }

    protected override void OnStop()
    {
      LogMessage(Shim.OnStop());
      // Clearing Shim means a later OnStart always builds a fresh one.
      Shim = null;
    }

    protected override void OnPause()
    {
      LogMessage(Shim.OnPause());
    }

    protected override void OnContinue()
    {
      LogMessage(Shim.OnContinue());
    }

    protected void LogMessage(string message)
    {
      LogMessage(message, EventLogEntryType.Information);
    }

    protected void LogMessage(string message, EventLogEntryType type)
    {
      // Null or empty results from Shim produce no event log entry.
      if(message == null || message == "") return;
      EventLog.WriteEntry(ServiceName, message, type);
    }
  }

  //==========================
  // MainClass Class
  //==========================
  public class MainClass
  {
    static void Main()
    {
      ServiceBase.Run(new Service());
    }
  }

  //==========================
  // AplServiceInstaller Class
  //==========================
  [RunInstaller(true)]
  public class AplServiceInstaller : Installer
  {
    private EventLogInstaller eventLogInstaller = null;
    private ServiceInstaller serviceInstaller = new ServiceInstaller();

    public AplServiceInstaller() : base()
    {
      // Keeps the EventLogInstaller found among the service installer's own children, so that
      // Install and Uninstall can set its Log.
      foreach(Installer installer in serviceInstaller.Installers)
      {
        if(!(installer is EventLogInstaller)) continue;
        eventLogInstaller = (EventLogInstaller)installer;
        break;
      }

      ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
      // The service runs as LocalSystem, so no credentials are stored.
      processInstaller.Account = ServiceAccount.LocalSystem;
      processInstaller.Username = null;
      processInstaller.Password = null;

      serviceInstaller.StartType = ServiceStartMode.Automatic;

      this.Installers.Add(processInstaller);
      this.Installers.Add(serviceInstaller);
    }

    public override void Install(IDictionary mySavedState)
    {
      ServiceSettings settings = new ServiceSettings();

      string name = settings.Name;

      // Setup the service
      serviceInstaller.DisplayName = name;
      serviceInstaller.ServiceName = name;
      // The name and log are saved so that Rollback and Uninstall can work without reading
      // service.ini again.
      mySavedState.Add("ServiceName", settings.Name);

      // Setup logging
      eventLogInstaller.Log = settings.Log;
      mySavedState.Add("ServiceLogName", settings.Log);

      // Perform the installation.
      base.Install(mySavedState);

      // Add service registry entries.
      RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + serviceInstaller.ServiceName, true);
      // These values are what GetRegSettings reads when the service starts.
      regkey.SetValue("Workspace", settings.Workspace);
      regkey.SetValue("Options", settings.Options);
      string imagePath = (string)regkey.GetValue("ImagePath");
      // Appending the quoted name makes it arrive as args[1] in the running service, even when it
      // contains spaces.
      imagePath = imagePath + " \"" + settings.Name + "\"";
      regkey.SetValue("ImagePath", imagePath);
      regkey.Close();
    }

    public override void Rollback(IDictionary mySavedState)
    {
      // Only the service name is restored here; the log name is not set during rollback.
      serviceInstaller.ServiceName = (string)mySavedState["ServiceName"];
      serviceInstaller.DisplayName = serviceInstaller.ServiceName;
      base.Rollback(mySavedState);
    }

    public override void Uninstall(IDictionary mySavedState) 
    {
      string name = (string)mySavedState["ServiceName"];

      // Setup the service
      serviceInstaller.ServiceName = name;
      serviceInstaller.DisplayName = name;

      // Setup logging
      eventLogInstaller.Log = (string)mySavedState["ServiceLogName"];

      // Perform the Uninstallation.
      base.Uninstall(mySavedState);
    }
  }

  //==========================
  // ServiceSettings Class
  //==========================
  class ServiceSettings
  {
    bool iniLoaded;
    string _Name = "";
    string _Workspace = "";
    string _Options = "";
    string _Log = "Application";

    public ServiceSettings() : base()
    {
      LoadIni();
    }

    public string Name { get { return _Name; } }
    public string Workspace { get { return _Workspace; } }
    public string Options { get { return _Options; } }

    public string Log { get { return _Log; } }

    /// <summary>
    /// Reads the service settings from service.ini.
    /// </summary>
    void LoadIni()
    {
      if(iniLoaded) return;
      // The relative path is resolved against the current working directory, not the executable's
      // folder.
      if(!File.Exists("service.ini")) 
        throw new FileNotFoundException("Could not find the configuration file.", "service.ini");


      string[] lines = ReadAllLines("service.ini");

      foreach(string line in lines)
      {
        int sep = line.IndexOf('=');

        // Skips lines without '=', lines that start with '=' and lines that end with '=', so a key
        // with an empty value keeps its default.
        if(sep == -1 || sep == 0 || sep == line.Length - 1) continue;
        // Keys are matched case-insensitively and values are trimmed. For example, " workspace =
        // app.dws " sets Workspace to "app.dws"; later lines override earlier ones and unknown
        // keys are ignored.
        string setting = line.Substring(0, sep).Trim().ToUpper();
        string val = line.Substring(sep + 1, line.Length - sep - 1).Trim();

        switch(setting)
        {
          case "NAME":
            this._Name = val;
            break;
          case "WORKSPACE":
            this._Workspace = val;
            break;
          case "OPTIONS":
            this._Options = val;
            break;
          case "LOG":
            this._Log = val;
            break;
        }
      }

      iniLoaded = true;
    }

    /// <summary>
    /// Reads the file as UTF-8 and returns its lines without line terminators.
    /// </summary>
    public static string[] ReadAllLines(string path)
    {
      ArrayList lines = new ArrayList();

      using(StreamReader streamReader = new StreamReader(path, Encoding.UTF8))
      {
        string line;

        while((line = streamReader.ReadLine()) != null)
          lines.Add(line);

        return (string[])lines.ToArray(typeof(string));        
      }
    }
  }
}
