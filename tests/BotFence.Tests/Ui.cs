using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace BotFence.Tests
{
  /// <summary>
  /// Runs the admin's forms on one UI thread (under Xvfb), reads their controls and answers their
  /// modal dialogs as a user would.
  /// </summary>
  public static class Ui
  {
    private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    private static readonly Thread thread = Start_thread();
    private static Exception dialog_error;
    // Set when an answer acted in the current dispatch of Application.Idle, so that no second
    // answer acts on what the first left on screen; the first Idle handler clears it.
    private static bool answered;

    private static Thread Start_thread()
    {
      var t = new Thread(() =>
      {
        Application.Idle += (sender, e) => answered = false;
        foreach (Action action in work.GetConsumingEnumerable()) action();
      }) { IsBackground = true };
      t.SetApartmentState(ApartmentState.STA);
      t.Start();
      return t;
    }

    public static void Run(Action action)
    {
      Exception error = null;
      var done = new ManualResetEventSlim();
      work.Add(() =>
      {
        try { action(); }
        catch (Exception e) { error = e; }
        finally { done.Set(); }
      });
      done.Wait();
      error = error ?? dialog_error;
      dialog_error = null;
      if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
    }

    public static T Get<T>(object owner, string field)
    {
      return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
    }

    /// <summary>
    /// Clicks the button, after showing the tab page that it is on.
    /// </summary>
    public static void Click(object owner, string button)
    {
      Button b = Get<Button>(owner, button);
      for (Control c = b; c != null; c = c.Parent)
      {
        if (c is TabPage) ((TabControl)c.Parent).SelectedTab = (TabPage)c;
      }
      b.PerformClick();
    }

    public static void Click_button(Form form, string text)
    {
      form.Controls.OfType<Button>().First(b => b.Text == text).PerformClick();
    }

    /// <summary>
    /// Answers the next dialog of type T once it shows on top and is ready, if a test of that is
    /// given. A failure in the answer closes the dialog and fails the test.
    /// </summary>
    public static void Answer<T>(Action<T> answer, Func<T, bool> ready = null) where T : Form
    {
      EventHandler idle = null;
      idle = (sender, e) =>
      {
        T dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible) as T;
        if (answered || dialog == null || (ready != null && !ready(dialog))) return;
        Application.Idle -= idle;
        answered = true;
        try
        {
          answer(dialog);
          answered = true;
        }
        catch (Exception error)
        {
          dialog_error = dialog_error ?? error;
          dialog.Close();
        }
      };
      Application.Idle += idle;
    }
  }
}
