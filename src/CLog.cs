using System;

namespace CLog
{
  using System.Windows.Forms;
  using System.IO;
  using System.Threading.Tasks;
  using System.Diagnostics;
  /// <summary>
  /// Provide logging with timestamps and write text into text file.
  /// </summary>
  public sealed class CLog
  {
    // A instance variable to avoid the repeation of the logging.
    public static CLog Instance { get; } = new CLog();

    // 参数被多进程使用，添加线程锁
    // write into the file 
    private readonly object logFileLock = new object();

    // 参数被多进程使用，添加线程锁
    // write into the file 
    private readonly object dataFileLock = new object();

    // 构造函数
    private CLog()
    {
      // No text box is attached until Init is called.
      this.LogText = null;
      LogFlag      = "系统日志";
    }
    public string LogFlag
    {
      get;set;

    }
    // A object of the element in the UI.
    public TextBox LogText { get; set; }

    
    public void Init(TextBox logbox,string flag)
    {
      this.LogFlag = flag;
      this.LogText = logbox;
    }

    // A code transferring to the UI thread
    private delegate void SetTextCallback(string text);

    /// <summary>
    /// Show the message in the textbox to let user know the current state.
    /// </summary>
    /// <param name="text"></param>
    public void ShowMessage(string text)
    {
      // Before Init there is no box and nothing is shown, but Log still writes the message to
      // file.
      if ( LogText == null ) return;

      // Are we on the same thread as our control?
      if ( LogText.InvokeRequired)
      {
        // This re-enters ShowMessage on the UI thread. BeginInvoke queues the call and returns
        // without waiting, so the caller never blocks on the UI.
        SetTextCallback callback = new SetTextCallback(ShowMessage);
        // If not send message thread to the same thread then set
        // Use begininvoke to give a global control.
        LogText.BeginInvoke( callback ,new object[] { text });
        return;
      }

      // Once the box holds more than 200 lines it is cleared and this message alone is shown, with
      // no timestamp and with trailing NUL characters trimmed. Later messages are appended after
      // it.
      if ( LogText.Lines.Length > 200 ) { LogText.Text = text.Trim('\0') + Environment.NewLine; return; }

      LogText.AppendText(DateTime.Now.ToString( "G" ) + "：" + text + Environment.NewLine);
      LogText.ScrollToCaret();
    }

    /// <summary>
    /// Write the text into text file with timestamps.
    /// </summary>
    public void Log(string message)
    {
      // The box is updated before the file task is queued, so the two timestamps can differ.
      ShowMessage(message);
      // Write the log by asyn.
      // Start a new task in other thread.
      Task.Factory.StartNew(() =>
      {
        // Background tasks may run at once; the lock keeps their writes to the same file from
        // interleaving or colliding within this process.
        lock ( logFileLock )
        {
          // LogFlag is read when the task runs, not when Log is called. A later Init can therefore
          // route an earlier message to the new category. The name has the form
          // "<flag>-yyyyMMdd-log.txt".
          string file = String.Format("{0}-{1}-{2}", LogFlag, DateTime.Today.ToString("yyyyMMdd"), "log.txt");

          try
          {
            // The path is relative, so it resolves against the process's current directory.
            file = @".\log\" + LogFlag + @"\" + file;
            // Is exist the directory
            if ( !Directory.Exists(@".\log\" + LogFlag) )
            {
              Directory.CreateDirectory(@".\log\" + LogFlag);
            }
            // Open the file to add logs.
            if ( File.Exists(file) )
            {
              // Write something the file stream.
              using ( StreamWriter sw = File.AppendText(file) )
              {
                sw.WriteLine(DateTime.Now.ToString( "G" ) + "：" + message);
                sw.Close();
              }
            }
            else
            {
              // Create the new file to add logs.
              using ( StreamWriter sw = new StreamWriter(file) )
              {
                sw.WriteLine(DateTime.Now.ToString( "G" ) + "：" + message);
                sw.Close();
              }
            }
          }
          catch
          {
          }
        }
      });
    }

    /// <summary>
    /// Debug logs information and exceptions.
    /// </summary>
    /// <param name="flag">flag of modular</param>
    /// <param name="err">An object of modular.</param>
    public void Log(string flag, Exception err)
    {
      // The text spans several lines, so one record becomes several lines in the file.
      string error = string.Format("{0}异常：{1}\n{2}\n{3}", flag, err.Message, err.TargetSite, err.StackTrace);

      Log(error);
    }

    /// <summary>
    /// Just record the error information.
    /// </summary>
    /// <param name="err">error information。</param>
    public void Log(Exception err)
    {
      string error = string.Format("{0}异常：{1}\n{2}\n{3}", LogFlag, err.Message, err.TargetSite, err.StackTrace);

      Log(error);
    }

    /// <summary>
    /// Write data，add to file
    /// </summary>
    /// <param name="data"></param>
    public void WriteData(string data)
    {
      Task.Factory.StartNew(() =>
      {
        // A separate lock lets data writes proceed without waiting on log writes.
        lock ( dataFileLock )
        {
          string file = String.Format("{0}-{1}-{2}", LogFlag, DateTime.Today.ToString("yyyyMMdd"), "data.txt");

          try
          {
            // Data files go under .\logdata\<flag>\ and are named "<flag>-yyyyMMdd-data.txt".
            file = @".\logdata\" + LogFlag + @"\" + file;

            if ( !Directory.Exists(@".\logdata\" + LogFlag) )
            {
              Directory.CreateDirectory(@".\logdata\" + LogFlag);
            }
            if ( File.Exists(file) )
            {
              using ( StreamWriter sw = File.AppendText(file) )
              {
                sw.WriteLine(DateTime.Now.ToString( "G" ) + "：" + data);
                sw.Close();
              }
            }
            else
            {
              using ( StreamWriter sw = new StreamWriter(file) )
              {
                sw.WriteLine(DateTime.Now.ToString( "G" ) + "：" + data);
                sw.Close();
              }
            }
          }
          catch
          {
          }
        }
      });
    }
  }
}
