/*
 * The rules that the jobs rest on: the lenient settings readers, the bell sequence and the clock.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Pins down the rules the jobs rest on: how the ini and settings readers treat loose lines, how
/// long bell and start messages stay, and how the clock is drawn.
/// </summary>
public class RuleTests : TimemanTest
{
    [Fact]
    public void SettingsReadersTakeLenientLinesAndIgnoreUnknownOnes()
    {
        // A missing space after "repeat=", dispTime= yes, only two sec values, an unknown key,
        // padded msg2 and Sound= x read as true, false, 70 130 0 0, ignored, trimmed text and 0.
        // Bell 1 keeps its default message.
        const string odd = "repeat=1\r\ndispTime= yes\r\nsec= 70 130\r\nnote= 無視\r\nmsg2=  二鈴  \r\nSound= x\r\n";
        File.WriteAllText(Settings, odd, Sjis);
        Start(odd);
        Assert.True(form.RepeatOption);
        Assert.False(form.TimeOption);
        Assert.Equal(new[] { 70, 130, 0, 0 }, form.sTimeSet.Select(t => t.time));
        Assert.Equal(new[] { "一鈴です", "二鈴" }, form.sTimeSet.Take(2).Select(t => t.text));
        Assert.Equal(0, form.SoundIndex);
        // Setting the opposite values first proves that what ReadFile shows comes from the file.
        form.TimeOption = true;
        form.RepeatOption = false;
        form.SoundIndex = 2;
        Configure(f3 =>
        {
            AnswerFileDialog(f3, "ReadFile");
            Assert.True(Get<CheckBox>(f3, "RepeatOption").Checked);
            Assert.True(Get<NumericUpDown>(f3, "R4M").Enabled);
            Assert.False(Get<CheckBox>(f3, "TimeOption").Checked);
            Assert.Equal(new decimal[] { 1, 10, 2, 10, 0, 0, 0, 0 }, Times(f3));
            Assert.Equal("二鈴", Get<TextBox>(f3, "R2Msg").Text);
            Assert.Equal(0, Get<ListBox>(f3, "listBox1").SelectedIndex);
            Click(f3, "Cancel");
        });
    }

    [Fact]
    public void EachBellRingsOnceAndMessagesShowForFourSeconds()
    {
        // The start message still shows at 3 seconds and is gone at 4. Bell 1 shows from 10
        // through 13 and is gone at 14, and it is logged once despite the ticks at 11 and 13.
        Start("repeat= 1\r\nsec= 10 20 30 40\r\nmsg1= 一鈴\r\nmsg4= 開始\r\n");
        Click(form, "Start");
        At(3);
        Assert.EndsWith("開始", Text(form, "Comment"));
        At(4);
        Assert.DoesNotContain("開始", Text(form, "Comment"));
        At(10); At(11); At(13);
        Assert.EndsWith("一鈴", Text(form, "Comment"));
        At(14);
        Assert.DoesNotContain("一鈴", Text(form, "Comment"));
        Assert.Single(Read(Log).Split('\n'), l => l.EndsWith(": 一鈴"));
    }

    /// <summary>
    /// Second 2 shows a colon and second 3 a dot, while dispTime= 0 leaves the comment empty.
    /// </summary>
    [Theory]
    [InlineData(1, 2, "10:05 ")]
    [InlineData(1, 3, "10.05 ")]
    [InlineData(0, 2, "")]
    public void ClockBlinksItsColonAndHidesWhenOff(int dispTime, int second, string shown)
    {
        Start("dispTime= " + dispTime + "\r\n");
        Set(form, "maindatetime", new DateTime(2026, 12, 18, 10, 5, second));
        Raise(form, "TimerWork");
        Assert.Equal(shown, Text(form, "Comment"));
    }
}
