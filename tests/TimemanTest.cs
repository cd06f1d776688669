/*
 * What the tests share: a Form1 made as Program.Main makes it, after a Timeman.ini is written
 * beside the running exe, and the ways a user reaches it. Timeman.ini, Log.txt and setting1.txt
 * are removed before and after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using Timeman;
using Xunit;

public abstract class TimemanTest : IDisposable
{
    protected static readonly Encoding Sjis = Encoding.GetEncoding("Shift_JIS");
    protected static readonly string Ini = Application.ExecutablePath.Remove(Application.ExecutablePath.Length - 3) + "ini";
    protected static readonly string Log = Path.Combine(Application.StartupPath, "Log.txt");
    protected static readonly string Settings = Path.Combine(Application.StartupPath, "setting1.txt");
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    protected Form1 form;
    protected Form2 form2 => Get<Form2>(form, "cForm2");

    protected TimemanTest() => Dispose();

    public void Dispose()
    {
        if (form != null)
        {
            form2.Dispose();
            form.Dispose();
        }
        foreach (var file in new[] { Ini, Log, Settings })
            File.Delete(file);
    }

    protected void Start(string ini, bool show = true)
    {
        File.WriteAllText(Ini, ini, Sjis);
        form = new Form1();
        if (show)
            form.Show();
    }

    protected static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, Any).GetValue(owner);

    protected static void Set(object owner, string field, object value) => owner.GetType().GetField(field, Any).SetValue(owner, value);

    /// <summary>The minutes and seconds of bells 1-3 and of the next start, as Form3 shows them.</summary>
    protected static decimal[] Times(Form3 f3) =>
        new[] { "R1M", "R1S", "R2M", "R2S", "R3M", "R3S", "R4M", "R4S" }.Select(n => Get<NumericUpDown>(f3, n).Value).ToArray();

    protected static string Text(object owner, string label) => Get<Label>(owner, label).Text;

    protected static object Raise(object owner, string method, params object[] args) =>
        owner.GetType().GetMethod(method, Any, null, args.Select(a => a is Form ? typeof(object) : a.GetType()).ToArray(), null)
            .Invoke(owner, args);

    protected static void Click(object owner, string control) => Raise(Get<Control>(owner, control), "OnClick", EventArgs.Empty);

    protected static string Read(string file) => Sjis.GetString(File.ReadAllBytes(file)).Replace("\r\n", "\n");

    protected static long Clip(string name) =>
        ((Stream)typeof(Form1).Assembly.GetType("Timeman.Properties.Resources").GetProperty(name, Any).GetValue(null)).Length;

    protected static long Played(Form owner) => Get<byte[]>(owner, "waveBuffer").Length;

    /// <summary>Puts the run's origin the given seconds (and half a second more) back, then ticks as the timer does.</summary>
    protected void At(int seconds)
    {
        Set(form, "OrginTick", (int)DateTime.Now.TimeOfDay.TotalMilliseconds - seconds * 1000 - 500);
        Raise(form, "OnTick", form, EventArgs.Empty);
    }

    /// <summary>Clicks the button, and answers the modal dialog it opens from a Windows Forms timer, as a user would.</summary>
    protected static void Answer(Button button, Func<Form> dialog, Action<Form> act)
    {
        ExceptionDispatchInfo failure = null;
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var shown = dialog();
            if (shown == null || !shown.Visible)
                return;
            timer.Stop();
            try { act(shown); }
            catch (Exception ex) { failure = ExceptionDispatchInfo.Capture(ex); shown.Close(); }
        };
        timer.Start();
        button.PerformClick();
        timer.Dispose();
        failure?.Throw();
    }

    protected void Configure(Action<Form3> act) =>
        Answer(Get<Button>(form, "Configure"), () => Get<Form3>(form, "cForm3"), f => act((Form3)f));

    /// <summary>Takes the file name that the dialog offers, setting1.txt beside the exe.</summary>
    protected static void AnswerFileDialog(Form3 f3, string button) =>
        Answer(Get<Button>(f3, button), () => Application.OpenForms.Cast<Form>().LastOrDefault(f => !(f is Form1 || f is Form2 || f is Form3)),
            f => ((Button)f.AcceptButton).PerformClick());
}
