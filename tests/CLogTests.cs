/*
 * Exercises CLog.Instance through xUnit: each test calls Init with a text box and a category flag,
 * drives ShowMessage, Log or WriteData, then checks the box at once and the files by polling.
 * xUnit builds a new instance per test, so the constructor moves the process into a fresh temp
 * directory before every test and the relative log and logdata folders never collide. ReadLines
 * waits for the background writes, and AssertStamped checks each line's time prefix and text.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CLog.Tests
{
  /// <summary>
  /// One test a job of CLog.Instance, then the rules they rest on. The singleton and the current
  /// directory are shared, so all tests stay in this one class, each in a fresh directory.
  /// </summary>
  public class CLogTests
  {
    private readonly TextBox box = new TextBox { Multiline = true };

    public CLogTests()
    {
      string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(dir);
      Environment.CurrentDirectory = dir;
    }

    // Polls log/<flag>/<flag>-yyyyMMdd-log.txt, or logdata/... -data.txt, until it holds count
    // lines, 10 seconds at most, since the library writes it in a background task.
    private static string[] ReadLines(string kind, string flag, int count)
    {
      // For flag "log" this is log/log/log-<today as yyyyMMdd>-log.txt; any kind other than "data"
      // goes under log.
      string file = Path.Combine(kind == "data" ? "logdata" : "log", flag, flag + "-" + DateTime.Today.ToString("yyyyMMdd") + "-" + kind + ".txt");
      string[] lines = new string[0];
      // 200 tries of 50 ms give the 10 second limit, and the loop stops early once enough lines
      // are read.
      for ( int i = 0; i < 200 && lines.Length < count; i++ )
      {
        Thread.Sleep(50);
        try
        {
          // IOException covers a file or folder not yet created, or one still held by the writer,
          // so the next try simply reads again.
          lines = File.ReadAllLines(file);
        }
        catch ( IOException )
        {
        }
      }
      Assert.Equal(count, lines.Length);
      return lines;
    }

    // A line is "<DateTime.Now "G">：<text>".
    private static void AssertStamped(string text, string line)
    {
      // The limit of 2 keeps any further full-width colons inside the message text.
      string[] parts = line.Split(new[] { '：' }, 2);
      Assert.Equal(text, parts[1]);
      Assert.InRange(DateTime.Parse(parts[0]), DateTime.Now.AddMinutes(-1), DateTime.Now);
    }

    [Fact]
    public void InitAttachesTheBoxAndNamesTheCategory()
    {
      TextBox other = new TextBox { Multiline = true };
      CLog.Instance.Init(other, "old");
      CLog.Instance.Init(box, "new");
      CLog.Instance.Log("message");
      AssertStamped("message", box.Lines[0]);
      Assert.Equal("", other.Text);
      ReadLines("log", "new", 1);
    }

    [Fact]
    public void ShowMessageAppendsAStampedLine()
    {
      CLog.Instance.Init(box, "show");
      CLog.Instance.ShowMessage("one");
      CLog.Instance.ShowMessage("two");
      AssertStamped("one", box.Lines[0]);
      AssertStamped("two", box.Lines[1]);
      Assert.False(Directory.Exists("log"));
    }

    [Fact]
    public void LogShowsAndWritesTheMessage()
    {
      CLog.Instance.Init(box, "log");
      CLog.Instance.Log("hello");
      AssertStamped("hello", box.Lines[0]);
      AssertStamped("hello", ReadLines("log", "log", 1)[0]);
    }

    [Fact]
    public void LogExceptionWritesTheRecord()
    {
      CLog.Instance.Init(box, "err");
      try
      {
        throw new InvalidOperationException("boom");
      }
      catch ( Exception err )
      {
        CLog.Instance.Log("module", err);
        CLog.Instance.Log(err);
      }
      string text = string.Join("\n", ReadLines("log", "err", 6));
      // Six lines for two records: each spans the stamped header, the method name and the first
      // stack frame, and Log(err) labels its record with the category flag "err".
      Assert.Contains("：module异常：boom\nVoid LogExceptionWritesTheRecord()\n  at CLog.Tests", text);
      Assert.Contains("：err异常：boom\nVoid LogExceptionWritesTheRecord()\n  at CLog.Tests", text);
    }

    [Fact]
    public void WriteDataWritesWithoutShowing()
    {
      CLog.Instance.Init(box, "data");
      CLog.Instance.WriteData("1,2,3");
      AssertStamped("1,2,3", ReadLines("data", "data", 1)[0]);
      Assert.Equal("", box.Text);
    }

    [Fact]
    public void ShowMessageClearsTheBoxPast200Lines()
    {
      CLog.Instance.Init(box, "clear");
      // Joining 200 nulls gives 199 newlines, so the box holds 200 empty lines and the next
      // message makes 201.
      box.Text = string.Join(Environment.NewLine, new string[200]);
      CLog.Instance.ShowMessage("kept");
      Assert.Equal(201, box.Lines.Length);
      // Past 200 lines the box is cleared first, and the trailing NUL characters are expected to
      // be gone from the shown text.
      CLog.Instance.ShowMessage("alone\0\0");
      Assert.Equal("alone" + Environment.NewLine, box.Text);
    }

    [Fact]
    public void SecondWriteAppendsToTheFile()
    {
      CLog.Instance.Init(box, "append");
      CLog.Instance.Log("first");
      CLog.Instance.WriteData("first");
      // Waiting for the first lines before writing again fixes the order, so the second record
      // must be each file's second line.
      ReadLines("log", "append", 1);
      ReadLines("data", "append", 1);
      CLog.Instance.Log("second");
      CLog.Instance.WriteData("second");
      AssertStamped("second", ReadLines("log", "append", 2)[1]);
      AssertStamped("second", ReadLines("data", "append", 2)[1]);
    }

    [Fact]
    public void InitWithNoBoxStillWritesTheFile()
    {
      // A null box must not stop file writing, and ShowMessage must not throw.
      CLog.Instance.Init(null, "nobox");
      CLog.Instance.ShowMessage("unseen");
      CLog.Instance.Log("written");
      AssertStamped("written", ReadLines("log", "nobox", 1)[0]);
    }
  }
}
