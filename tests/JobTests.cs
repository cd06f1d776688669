/*
 * One test for each job of the program, each through a Form1 made as Program.Main makes it, with a
 * Timeman.ini written beside the running exe. Timed jobs move the run's origin instead of waiting.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Timeman;
using Xunit;

/// <summary>
/// Drives the main window through each user-facing job and checks what it shows, plays, logs and
/// saves. Each test writes an ini and builds Form1 through Start, then acts by clicks, key events
/// and handlers called by reflection. At(n) moves the run's origin n and a half seconds back and
/// ticks once, so bell times are reached without waiting. Dialogs that block the click are answered
/// from a timer by Configure and Answer.
/// </summary>
public class JobTests : TimemanTest
{
    /// <summary>
    /// Bells ring at 5, 10 and 15 seconds and the cycle is 20 seconds. msg1 to msg3 go with the
    /// bells and msg4 with the start, and Sound= 1 picks the pipo clips. Each test puts its own
    /// repeat line in front.
    /// </summary>
    const string Bells = "dispTime= 1\r\nsec= 5 10 15 20\r\nmsg1= 一鈴です\r\nmsg2= 二鈴です\r\nmsg3= 終了です\r\nmsg4= 開始\r\nSecondWindow= 1\r\nSound= 1\r\n";

    [Fact]
    public void StartShowsTheWindowReadsTheIniAndLogs()
    {
        Start("repeat= 1\r\n" + Bells);
        Assert.Equal("TimeManager", form.Text);
        Assert.Equal(new[] { "Start", "Stop", "Configuration ..", "About .." },
            new[] { "Start", "Stop", "Configure", "About" }.Select(n => Get<Button>(form, n).Text));
        Assert.Equal("00:00", Text(form, "MainTime"));
        Assert.True(form.RepeatOption);
        Assert.Equal(new[] { 5, 10, 15, 20 }, form.sTimeSet.Select(t => t.time));
        // The fourth time and message belong to the start of a run, so msg4 lands at index 3.
        Assert.Equal("開始", form.sTimeSet[3].text);
        Assert.Equal(1, form.SoundIndex);
        Assert.True(form2.Visible);
        Assert.Contains("starting the Application", Read(Log));
        At(1);
        // One tick with dispTime= 1 writes the clock as two digits, a colon or a dot, two digits
        // and a space.
        Assert.Matches(@"^\d\d[:.]\d\d $", Text(form, "Comment"));
    }

    [Fact]
    public void TimedRunRingsTheThreeBellsAndEnds()
    {
        Start("repeat= 0\r\n" + Bells);
        form.OnKeyDown(form, new KeyEventArgs(Keys.F1));
        Assert.EndsWith("開始", Text(form, "Comment"));
        string[] messages = { "一鈴です", "二鈴です", "終了です" };
        for (int bell = 1; bell <= 3; bell++)
        {
            // Each At lands half a second past a bell, and only whole seconds show, giving 00:05,
            // 00:10 and 00:15. Bell n plays clip pipoN, which is compared by its length.
            At(5 * bell);
            Assert.Equal("00:" + (5 * bell).ToString("D2"), Text(form, "MainTime"));
            Assert.EndsWith(messages[bell - 1], Text(form, "Comment"));
            Assert.Equal(Clip("pipo" + bell), Played(form));
            Assert.Contains(messages[bell - 1], Read(Log));
        }
        At(16);
        Assert.Equal("00:00", Text(form, "MainTime"));
    }

    [Fact]
    public void RepeatRestartsTheCountAtTheCycleLength()
    {
        Start("repeat= 1\r\n" + Bells);
        Click(form, "Start");
        Assert.Equal(Clip("pipo1"), Played(form));
        At(5); At(10); At(15);
        Assert.Equal("00:15", Text(form, "MainTime"));
        // At 20 seconds, the fourth time, the count wraps to 00:00 and the start message and first
        // clip come back. The log then holds two start lines, one for the first start and one for
        // the wrap.
        At(20);
        Assert.Equal("00:00", Text(form, "MainTime"));
        Assert.EndsWith("開始", Text(form, "Comment"));
        Assert.Equal(Clip("pipo1"), Played(form));
        Assert.Equal(2, Read(Log).Split('\n').Count(l => l.EndsWith(": 開始")));
    }

    [Fact]
    public void StopEndsTheRun()
    {
        Start("repeat= 1\r\n" + Bells);
        Click(form, "Start");
        At(2);
        Assert.Equal("00:02", Text(form, "MainTime"));
        form.OnKeyDown(form, new KeyEventArgs(Keys.F2));
        Assert.Contains("stopping", Read(Log));
        At(3);
        Assert.Equal("00:00", Text(form, "MainTime"));
    }

    [Fact]
    public void ConfigurationShowsAppliesAndCancels()
    {
        Start("sec= 125 600 630 650\r\nmsg2= 質疑開始\r\nSecondWindow= 1\r\n");
        Configure(f3 =>
        {
            // The times 125, 600, 630 and 650 seconds show as 2:05, 10:00, 10:30 and 10:50. With
            // no repeat line, the next-start fields stay disabled until RepeatOption is ticked.
            Assert.Equal(new decimal[] { 2, 5, 10, 0, 10, 30, 10, 50 }, Times(f3));
            Assert.Equal("質疑開始", Get<TextBox>(f3, "R2Msg").Text);
            Assert.False(Get<NumericUpDown>(f3, "R4M").Enabled);
            Click(f3, "RepeatOption");
            Assert.True(Get<NumericUpDown>(f3, "R4S").Enabled);
            // With R1S still at 5, three minutes give 3 * 60 + 5 = 185 seconds for bell 1.
            Get<NumericUpDown>(f3, "R1M").Value = 3;
            Get<CheckBox>(f3, "SecondWindowOption").Checked = false;
            Get<CheckBox>(f3, "TimeOption").Checked = false;
            Get<ListBox>(f3, "listBox1").SelectedIndex = 2;
            Click(f3, "Ok");
        });
        Assert.Equal(185, form.sTimeSet[0].time);
        Assert.True(form.RepeatOption);
        Assert.False(form.TimeOption);
        Assert.Equal(2, form.SoundIndex);
        Assert.False(form2.Visible);
        // Cancel drops both changes, so bell 1 stays at 185 and the second window stays hidden.
        Configure(f3 =>
        {
            Get<NumericUpDown>(f3, "R1M").Value = 9;
            Get<CheckBox>(f3, "SecondWindowOption").Checked = true;
            Click(f3, "Cancel");
        });
        Assert.Equal(185, form.sTimeSet[0].time);
        Assert.False(form2.Visible);
    }

    [Theory]
    [InlineData(0, "poot")]
    [InlineData(1, "pipo")]
    [InlineData(2, "teen")]
    [InlineData(-1, "teen")]
    public void BellPreviewAndRunPlayTheChosenSet(int sound, string set)
    {
        Start("repeat= 1\r\nSound= " + sound + "\r\n");
        Click(form, "Start");
        Assert.Equal(Clip(set + "1"), Played(form));
        Configure(f3 =>
        {
            for (int bell = 1; bell <= 3; bell++)
            {
                // Form3's bell buttons preview clips 1 to 3 into its own waveBuffer, from the same
                // set the run uses.
                Click(f3, "Bell" + bell);
                Assert.Equal(Clip(set + bell), Played(f3));
            }
            Click(f3, "Cancel");
        });
    }

    [Fact]
    public void SettingsFileIsSavedAndReadBack()
    {
        Start("repeat= 0\r\n" + Bells);
        Configure(f3 =>
        {
            // Bell 2 is at 10 seconds in Bells, so one minute makes it 70, which the saved sec
            // line shows.
            Get<NumericUpDown>(f3, "R2M").Value = 1;
            Get<TextBox>(f3, "R4Msg").Text = "次の方";
            // WriteFile saves the dialog's current values, not the main window's, since the main
            // window never receives these edits.
            AnswerFileDialog(f3, "WriteFile");
            Click(f3, "RepeatOption");
            Get<NumericUpDown>(f3, "R2M").Value = 7;
            Get<TextBox>(f3, "R4Msg").Text = "";
            // Reading the file back undoes the later edits: R2M returns to 1, the message comes
            // back, and RepeatOption clears with its fields disabled again.
            AnswerFileDialog(f3, "ReadFile");
            Assert.Equal(1, Get<NumericUpDown>(f3, "R2M").Value);
            Assert.Equal(10, Get<NumericUpDown>(f3, "R2S").Value);
            Assert.Equal("次の方", Get<TextBox>(f3, "R4Msg").Text);
            Assert.False(Get<CheckBox>(f3, "RepeatOption").Checked);
            Assert.False(Get<NumericUpDown>(f3, "R4M").Enabled);
            Click(f3, "Cancel");
        });
        // Read turns CRLF into LF, so this is the file's line order: repeat first, then dispTime,
        // sec, msg1 to msg4, SecondWindow and Sound.
        Assert.Equal("repeat= 0\ndispTime= 1\nsec= 5 70 15 20\nmsg1= 一鈴です\nmsg2= 二鈴です\nmsg3= 終了です\nmsg4= 次の方\n"
            + "SecondWindow= 1\nSound= 1\n", Read(Settings));
    }

    [Fact]
    public void SecondWindowMirrorsAndRefusesToClose()
    {
        Start("repeat= 0\r\n" + Bells);
        Click(form, "Start");
        At(5);
        Assert.Equal("00:05", Text(form2, "MainTime"));
        Assert.Equal(Text(form, "Comment"), Text(form2, "Comment"));
        // A close by the user is refused, and the second window stays shown and undisposed. A
        // close for ApplicationExitCall is let through.
        form2.Close();
        Assert.False(form2.IsDisposed);
        Assert.True(form2.Visible);
        var exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
        Raise(form2, "OnFormClosing", exit);
        Assert.False(exit.Cancel);
    }

    [Fact]
    public void FullScreenAndBackInBothWindows()
    {
        // Windows that X has not mapped yet: once mapped, Mono reads the maximized state back from
        // X wrongly on 64-bit machines, and keeps the outer size when a border changes, so only the
        // main window, whose handle is not created yet, is compared for its client size.
        Start("SecondWindow= 0\r\n", show: false);
        // The main window enters full screen when its time label is double-clicked and leaves on
        // Escape. The second window uses its first menu item and a double-click on panel1.
        foreach (Form window in new Form[] { form, form2 })
        {
            var size = window.ClientSize;
            var items = Get<ContextMenuStrip>(window, "contextMenuStrip1").Items;
            if (window == form)
                Raise(Get<Label>(window, "MainTime"), "OnDoubleClick", EventArgs.Empty);
            else
                items[0].PerformClick();
            Assert.Equal(FormBorderStyle.None, window.FormBorderStyle);
            Assert.Equal(FormWindowState.Maximized, window.WindowState);
            // In full screen only the second menu item is available, and back at normal size only
            // the first.
            Assert.Equal(new[] { false, true }, items.Cast<ToolStripItem>().Select(i => i.Available));
            if (window == form)
                Raise(window, "OnKeyDown", window, new KeyEventArgs(Keys.Escape));
            else
                Raise(Get<Panel>(window, "panel1"), "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(FormBorderStyle.Sizable, window.FormBorderStyle);
            Assert.Equal(FormWindowState.Normal, window.WindowState);
            if (window == form)
                Assert.Equal(size, window.ClientSize);
            Assert.Equal(new[] { true, false }, items.Cast<ToolStripItem>().Select(i => i.Available));
        }
    }

    [Fact]
    public void TextFollowsTheClientSize()
    {
        Start("repeat= 0\r\n" + Bells);
        foreach (Form window in new Form[] { form, form2 })
        {
            var time = Get<Label>(window, "MainTime");
            var comment = Get<Label>(window, "Comment");
            float before = time.Font.Size, commentBefore = comment.Font.Size;
            window.ClientSize = new System.Drawing.Size(window.ClientSize.Width * 2, window.ClientSize.Height * 2);
            Assert.True(time.Font.Size > before && comment.Font.Size > commentBefore);
            // The comment label's top sits 80% of the way down the area below a 30-pixel offset on
            // the main window, with no offset on the second. For a height of 240 that gives (240 -
            // 30) * 0.8 + 30 = 198.
            int top = window == form ? 30 : 0;
            Assert.Equal((int)((window.ClientSize.Height - top) * 0.8 + top), comment.Top);
        }
    }

    [Fact]
    public void AboutOpensModallyAndCloses()
    {
        Start("");
        Form4 about = null;
        // The click blocks in ShowDialog, so Answer polls the open forms for a visible Form4 and
        // presses its accept button from a timer. The dialog is expected to be disposed once it
        // closes.
        Answer(Get<Button>(form, "About"), () => Application.OpenForms.OfType<Form4>().FirstOrDefault(), f =>
        {
            about = (Form4)f;
            Assert.True(f.Modal);
            Assert.Contains("TimeManager", f.Controls.Cast<Control>().Select(c => c.Text));
            ((Button)f.AcceptButton).PerformClick();
        });
        Assert.True(about.IsDisposed);
    }

    [Fact]
    public void ExitSavesTheSettingsForTheNextStart()
    {
        Start("repeat= 0\r\n" + Bells);
        // Closing the main window writes its current fields to the ini, and a new Form1 reads them
        // back.
        form.RepeatOption = true;
        form.sTimeSet[2].time = 900;
        form.sTimeSet[2].text = "時間です";
        form.Close();
        Assert.Contains("Terminating", Read(Log));
        Assert.Equal("repeat= 1\ndispTime= 1\nsec= 5 10 900 20\nmsg1= 一鈴です\nmsg2= 二鈴です\nmsg3= 時間です\nmsg4= 開始\n"
            + "SecondWindow= 1\nSound= 1\n", Read(Ini));
        form = new Form1();
        Assert.True(form.RepeatOption);
        Assert.Equal(900, form.sTimeSet[2].time);
        Assert.Equal("時間です", form.sTimeSet[2].text);
    }
}
