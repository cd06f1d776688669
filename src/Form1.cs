/*
 * Runs a talk timer that counts elapsed seconds from Start, rings up to three bells at set seconds
 * and shows the count and a message line on this form and on a second window. A 20 ms timer turns
 * wall-clock milliseconds since midnight into whole seconds since OrginTick and calls TimerWork
 * once for each new second. TimerWork formats the display, steps bellstate through the three bells
 * and, with repeat on, restarts the cycle at the fourth time. Settings live in an ini file beside
 * the executable; they are read at construction and written on closing, and events are appended to
 * Log.txt. Sounds are embedded wave resources, copied into a pinned buffer and played
 * asynchronously through winmm PlaySound.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace Timeman
{
    public class Form1 : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button Start;
        private System.Windows.Forms.Button Stop;
        private System.Windows.Forms.Button About;
        private System.Windows.Forms.Button Configure;
        private System.Windows.Forms.Label MainTime;
        private System.Windows.Forms.Label Comment;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem 全画面表示ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 小さなサイズに戻すToolStripMenuItem;
        private Form2 cForm2;
        private Form3 cForm3;
        private Form4 cForm4;

        /// <summary>
        /// Indexes 0, 1 and 2 hold the seconds and messages of the three bells. Index 3 holds the
        /// cycle length at which a repeating run restarts, and the message shown for the first
        /// seconds of a cycle. The defaults are 360, 600, 630 and 650 seconds.
        /// </summary>
        public TimeSet[] sTimeSet = new TimeSet[4];
        public bool Form2Option;
        /// <summary>
        /// When true, the message line starts with the wall clock as hours and minutes.
        /// </summary>
        public bool TimeOption = true;
        /// <summary>
        /// When true, the count restarts at sTimeSet[3].time and Start rings the first bell sound.
        /// When false, the run stops at the third bell.
        /// </summary>
        public bool RepeatOption;

        private string IniFileName = "";
        /// <summary>
        /// Picks the sound set in Playtin1 to Playtin3: 0 and 1 pick two sets, and any other value
        /// picks the third.
        /// </summary>
        public int SoundIndex;

        private string LogFileName = "";

        /// <summary>
        /// Takes the sound as a raw pointer, so either a pinned in-memory wave image or
        /// IntPtr.Zero, which stops playback, can be passed.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "PlaySound")]
        private static extern bool PlaySound(IntPtr pszSound, IntPtr hmod, PlaySoundFlags fdwSound);
        /// <summary>
        /// Flag values are ORed together; this form uses only SND_MEMORY, SND_ASYNC and SND_PURGE.
        /// </summary>
        public enum PlaySoundFlags : int
        {
            SND_SYNC = 0x0000,
            SND_ASYNC = 0x0001,
            SND_NODEFAULT = 0x0002,
            SND_MEMORY = 0x0004,
            SND_LOOP = 0x0008,
            SND_NOSTOP = 0x0010,
            SND_NOWAIT = 0x00002000,
            SND_ALIAS = 0x00010000,
            SND_ALIAS_ID = 0x00110000,
            SND_FILENAME = 0x00020000,
            SND_RESOURCE = 0x00040004,
            SND_PURGE = 0x0040,
            SND_APPLICATION = 0x0080,
        };
        /// <summary>
        /// True between Start and Stop, or until the third bell ends a non-repeating run. While it
        /// is false, ticks show 00:00 and no bells ring.
        /// </summary>
        private bool runflag;
        private bool FullScreenMode;
        /// <summary>
        /// Window state, border and client size saved by ToFullScreen and put back by
        /// ToNormalScreen.
        /// </summary>
        private FormWindowState prevFormState;
        private FormBorderStyle prevFormStyle;
        private Size prevFormSize;

        public Form1()
        {
            Process p = Process.GetCurrentProcess();
            p.PriorityClass = System.Diagnostics.ProcessPriorityClass.AboveNormal;
            InitializeComponent();
            cForm2 = new Form2();
            cForm2.pointer = this;


            // The defaults must exist before readSettings runs, because it writes into these
            // objects rather than creating them; a missing ini entry therefore keeps its default.
            sTimeSet[0] = new TimeSet(360, "一鈴です");
            sTimeSet[1] = new TimeSet(600, "質疑開始");
            sTimeSet[2] = new TimeSet(630, "質疑打切");
            sTimeSet[3] = new TimeSet(650, "開始");

            TimeOption = true;
            RepeatOption = false;

            // The ini path is derived first because readSettings opens it. Form2Option, read
            // there, decides below whether the second window is shown.
            setIniFileName();
            readSettings();
            // Plays the embedded silence resource through the same pinned-buffer path that the
            // bells use.
            Playsilence();
            // Ticks arrive through the message loop, so the first one comes after this constructor
            // returns, by which time LogFileName is already set.
            timer1.Enabled = true;

            // writeLogs appends to LogFileName, so the name must be set before the first log line.
            setLogFileName();
            writeLogs("starting the Application");
            setFontandPosition();
            if (Form2Option)
            {
                cForm2.Show();
            }
            FullScreenMode = false;
            prevFormState = FormWindowState.Normal;
            prevFormStyle = FormBorderStyle.Sizable;
            // Starting values for the saved window state; ToFullScreen overwrites them before any
            // switch.
            prevFormSize = this.ClientSize;
        }

        private void setFontandPosition() //フォントサイズの自動調整
        {
            // widthRatio is the text width per point of font size, and heightRatio is the text height
            // per point. Both are tuned for "00:00" in MS UI Gothic.
            double widthRatio = 2.8533333333333335;
            double heightRatio = 0.92;

            double fsize;
            double width, height, x, y;
            double rightMargin = 0.26;
            double topMargin = 0.22;
            // The time text is sized so its height is 78% of the area below the 30-pixel button
            // strip, then shrunk if its width would pass 98% of the client width. With the
            // designer's 484 by 266 client, fsize = 236 * 0.78 / 0.92 ≈ 200.1 and width ≈ 570.9.
            // That is above 474.3, so fsize becomes about 166.2.
            fsize = (this.ClientSize.Height - 30) * (0.39 * 2) / heightRatio;
            // Font sizes must be positive, so very small windows are clamped to 1 point.
            if (fsize < 1)
            {
                fsize = 1;
            }
            width = widthRatio * fsize;
            height = heightRatio * fsize;
            if (this.ClientSize.Width * 0.98 < width)
            {
                fsize = fsize * this.ClientSize.Width * 0.98 / width;
                if (fsize < 1)
                {
                    fsize = 1;
                }
                width = widthRatio * fsize;
                height = heightRatio * fsize;
            }
            // The label keeps its font when the new one is equal, so only a replaced font is
            // disposed.
            System.Drawing.Font oldFont = this.MainTime.Font;
            this.MainTime.Font = new System.Drawing.Font("MS UI Gothic", (float)fsize);
            if (this.MainTime.Font != oldFont)
            {
                oldFont.Dispose();
            }
            // Centres the text at half the width and at 39% of the area below the strip, then
            // moves it left and up by fractions of the font size.
            x = this.ClientSize.Width * 0.5 - width / 2 - rightMargin * fsize;
            y = (this.ClientSize.Height - 30) * 0.39 - height / 2 - topMargin * fsize + 30;
            this.MainTime.Location = new System.Drawing.Point((int)x, (int)y);

            // The message line gets 15% of the lower area's height and is estimated at 12 font
            // sizes wide. At 484 by 266 that is 35.4 points and a width of 424.8, which is under
            // 474.3, so no shrinking happens.
            fsize = (this.ClientSize.Height - 30) * 0.15;
            if (fsize < 1)
            {
                fsize = 1;
            }
            width = fsize * 12;
            if (this.ClientSize.Width * 0.98 < width)
            {
                fsize = this.ClientSize.Width * 0.98 * fsize / width;
                if (fsize < 1)
                {
                    fsize = 1;
                }
            }
            oldFont = this.Comment.Font;
            this.Comment.Font = new System.Drawing.Font("MS UI Gothic", (float)fsize);
            if (this.Comment.Font != oldFont)
            {
                oldFont.Dispose();
            }
            x = 0;
            // Left-aligned at 80% of the lower area; at the default size, 236 * 0.8 + 30 gives y =
            // 218.
            y = (this.ClientSize.Height - 30) * 0.8 + 30;
            this.Comment.Location = new System.Drawing.Point((int)x, (int)y);
            // The panel holds every control, the context menu and the double-click handling, so it
            // is kept the size of the client area.
            panel1.Size = this.ClientSize;
        }
        public void ToFullScreen()
        {
            // The current state is saved before anything changes, so ToNormalScreen can restore
            // it. The Resize event raised by the switch then lays the text out again.
            prevFormState = this.WindowState;
            prevFormStyle = this.FormBorderStyle;
            prevFormSize = this.ClientSize;
            this.FormBorderStyle = FormBorderStyle.None;
            this.WindowState = FormWindowState.Maximized;
            FullScreenMode = true;
        }
        public void ToNormalScreen()
        {
            // The border and state are changed back before the size is restored, so the size is
            // set with the border in place and not taken as the restored window's outer size.
            this.FormBorderStyle = prevFormStyle;
            this.WindowState = prevFormState;
            this.ClientSize = prevFormSize;
            FullScreenMode = false;
        }
        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.Start = new System.Windows.Forms.Button();
            this.Stop = new System.Windows.Forms.Button();
            this.About = new System.Windows.Forms.Button();
            this.Configure = new System.Windows.Forms.Button();
            this.MainTime = new System.Windows.Forms.Label();
            this.Comment = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.全画面表示ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.小さなサイズに戻すToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 20;
            this.timer1.Tick += new System.EventHandler(this.OnTick);
            // 
            // Start
            // 
            this.Start.BackColor = System.Drawing.Color.YellowGreen;
            this.Start.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Start.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Start.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.Start.Location = new System.Drawing.Point(1, 1);
            this.Start.Name = "Start";
            this.Start.Size = new System.Drawing.Size(105, 28);
            this.Start.TabIndex = 2;
            this.Start.Text = "Start";
            this.Start.UseVisualStyleBackColor = false;
            this.Start.Click += new System.EventHandler(this.OnStart);
            // 
            // Stop
            // 
            this.Stop.BackColor = System.Drawing.Color.DarkSalmon;
            this.Stop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Stop.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold);
            this.Stop.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.Stop.Location = new System.Drawing.Point(106, 1);
            this.Stop.Name = "Stop";
            this.Stop.Size = new System.Drawing.Size(105, 28);
            this.Stop.TabIndex = 3;
            this.Stop.Text = "Stop";
            this.Stop.UseVisualStyleBackColor = false;
            this.Stop.Click += new System.EventHandler(this.OnStop);
            // 
            // About
            // 
            this.About.BackColor = System.Drawing.Color.AliceBlue;
            this.About.Cursor = System.Windows.Forms.Cursors.Hand;
            this.About.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold);
            this.About.ForeColor = System.Drawing.Color.LightGray;
            this.About.Location = new System.Drawing.Point(316, 1);
            this.About.Name = "About";
            this.About.Size = new System.Drawing.Size(105, 28);
            this.About.TabIndex = 5;
            this.About.Text = "About ..";
            this.About.UseVisualStyleBackColor = false;
            this.About.Click += new System.EventHandler(this.OnAbout);
            // 
            // Configure
            // 
            this.Configure.BackColor = System.Drawing.Color.PaleTurquoise;
            this.Configure.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Configure.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold);
            this.Configure.ForeColor = System.Drawing.Color.Silver;
            this.Configure.Location = new System.Drawing.Point(211, 1);
            this.Configure.Name = "Configure";
            this.Configure.Size = new System.Drawing.Size(105, 28);
            this.Configure.TabIndex = 4;
            this.Configure.Text = "Configuration ..";
            this.Configure.UseVisualStyleBackColor = false;
            this.Configure.Click += new System.EventHandler(this.OnConfigure);
            // 
            // MainTime
            // 
            this.MainTime.AutoSize = true;
            this.MainTime.Font = new System.Drawing.Font("MS UI Gothic", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.MainTime.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.MainTime.Location = new System.Drawing.Point(27, 88);
            this.MainTime.Name = "MainTime";
            this.MainTime.Size = new System.Drawing.Size(78, 27);
            this.MainTime.TabIndex = 1;
            this.MainTime.Text = "00:00";
            this.MainTime.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            // 
            // Comment
            // 
            this.Comment.AutoSize = true;
            this.Comment.Font = new System.Drawing.Font("MS UI Gothic", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Comment.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.Comment.Location = new System.Drawing.Point(27, 156);
            this.Comment.Name = "Comment";
            this.Comment.Size = new System.Drawing.Size(78, 27);
            this.Comment.TabIndex = 6;
            this.Comment.Text = "00:00";
            this.Comment.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            // 
            // panel1
            // 
            this.panel1.ContextMenuStrip = this.contextMenuStrip1;
            this.panel1.Controls.Add(this.About);
            this.panel1.Controls.Add(this.Configure);
            this.panel1.Controls.Add(this.Stop);
            this.panel1.Controls.Add(this.Start);
            this.panel1.Controls.Add(this.Comment);
            this.panel1.Controls.Add(this.MainTime);
            this.panel1.Location = new System.Drawing.Point(-2, -1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(486, 263);
            this.panel1.TabIndex = 7;
            this.panel1.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.全画面表示ToolStripMenuItem,
            this.小さなサイズに戻すToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(161, 48);
            // 
            // 全画面表示ToolStripMenuItem
            // 
            this.全画面表示ToolStripMenuItem.Name = "全画面表示ToolStripMenuItem";
            this.全画面表示ToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.全画面表示ToolStripMenuItem.Text = "全画面表示";
            this.全画面表示ToolStripMenuItem.Click += new System.EventHandler(this.OnToFullScreen);
            // 
            // 小さなサイズに戻すToolStripMenuItem
            // 
            this.小さなサイズに戻すToolStripMenuItem.Name = "小さなサイズに戻すToolStripMenuItem";
            this.小さなサイズに戻すToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
            this.小さなサイズに戻すToolStripMenuItem.Text = "小さなサイズに戻す";
            this.小さなサイズに戻すToolStripMenuItem.Visible = false;
            this.小さなサイズに戻すToolStripMenuItem.Click += new System.EventHandler(this.OnToNormalScreen);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 266);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(450, 300);
            this.Name = "Form1";
            this.Text = "TimeManager";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.ResizeEnd += new System.EventHandler(this.OnResizeEnd);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.Resize += new System.EventHandler(this.OnResize);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private GCHandle gcHandle;
        private byte[] waveBuffer;
        private void OnConfigure(object sender, System.EventArgs e)
        {
            // The dialog gets a back reference to this form. Once it closes, Form2Option is read
            // again to show or hide the second window.
            cForm3 = new Form3();
            cForm3.pointer = this;
            cForm3.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // and a new one is built on each click.
            cForm3.Dispose();
            if (Form2Option)
            {
                cForm2.Show();
            }
            else
            {
                cForm2.Hide();
            }
        }

        private void setIniFileName()
        {
            string ostr;
            int p;

            ostr = Application.ExecutablePath;
            // Replaces the last three characters of the executable path, so Timeman.exe becomes
            // Timeman.ini beside it; this requires a three-letter extension.
            p = ostr.Length - 3;
            IniFileName = ostr.Remove(p, 3) + "ini";
        }
        private void readSettings()
        {
            if (File.Exists(IniFileName))
            {
                StreamReader sr = new StreamReader(IniFileName, Encoding.GetEncoding("Shift_JIS"));
                string str;
                string[] istr;
                int i;
                int j;
                // Each line goes to the first key in this chain that appears anywhere in it, so
                // the order of the checks decides overlaps. Lines matching no key are ignored, and
                // a missing file leaves every default in place.
                while ((str = sr.ReadLine()) != null)
                {
                    if (0 <= str.IndexOf("repeat="))
                    {
                        str = str.Replace("repeat=", "");
                        // int.Parse accepts the space that writeSettings puts after '='. Any value
                        // that cannot be parsed becomes 0, which turns the option off.
                        try
                        {
                            j = int.Parse(str);
                        }
                        catch
                        {
                            j = 0;
                        }
                        if (j == 1 )
                        {
                            RepeatOption = true;
                        }
                        else
                        {
                            RepeatOption = false;
                        }
                    }
                    else if (0 <= str.IndexOf("dispTime="))
                    {
                        str = str.Replace("dispTime=", "");
                        try
                        {
                            j = int.Parse(str);
                        }
                        catch
                        {
                            j = 0;
                        }
                        if (j == 1)
                        {
                            TimeOption = true;
                        }
                        else
                        {
                            TimeOption = false;
                        }
                    }
                    else if (0 <= str.IndexOf("SecondWindow="))
                    {
                        str = str.Replace("SecondWindow=", "");
                        try
                        {
                            j = int.Parse(str);
                        }
                        catch
                        {
                            j = 0;
                        }
                        if (j == 1)
                        {
                            Form2Option = true;
                        }
                        else
                        {
                            Form2Option = false;
                        }
                    }
                    else if (0 <= str.IndexOf("Sound="))
                    {
                        str = str.Replace("Sound=", "");
                        try
                        {
                            j = int.Parse(str);
                        }
                        catch
                        {
                            j = 0;
                        }
                        // Stored as read, with no range check.
                        SoundIndex = j;
                    }
                    else if (0 <= str.IndexOf("sec="))
                    {
                        str = str.Replace("sec=", "");
                        str = str.Trim();
                        // The trimmed line is split on single spaces, so "sec= 360 600 630 650"
                        // yields four numbers. A missing token, or an empty one from doubled
                        // spaces, is caught and stored as 0.
                        istr = str.Split(' ');
                        for (i = 0; i < 4; i++)
                        {
                            try
                            {
                                sTimeSet[i].time = int.Parse(istr[i]);
                            }
                            catch
                            {
                                sTimeSet[i].time = 0;
                            }
                        }
                    }
                    else if (0 <= str.IndexOf("msg1="))
                    {
                        str = str.Replace("msg1=", "");
                        // Message text is trimmed, so spaces around it are lost across a save and
                        // reload.
                        sTimeSet[0].text = str.Trim();
                    }
                    else if (0 <= str.IndexOf("msg2="))
                    {
                        str = str.Replace("msg2=", "");
                        sTimeSet[1].text = str.Trim();
                    }
                    else if (0 <= str.IndexOf("msg3="))
                    {
                        str = str.Replace("msg3=", "");
                        sTimeSet[2].text = str.Trim();
                    }
                    else if (0 <= str.IndexOf("msg4="))
                    {
                        str = str.Replace("msg4=", "");
                        sTimeSet[3].text = str.Trim();
                    }
                }
                sr.Close();
            }
        }

        private void writeSettings()
        {
            // Overwrites the file in the same Shift_JIS key= value format that readSettings
            // parses, so every setting round-trips. The method is private and runs only from
            // OnFormClosing, so changes made in the configuration dialog reach the file only on
            // closing.
            StreamWriter sw = new StreamWriter(IniFileName, false, Encoding.GetEncoding("Shift_JIS"));
            string str;
            int i;
            if (RepeatOption)
            {
                sw.WriteLine("repeat= 1");
            }
            else
            {
                sw.WriteLine("repeat= 0");
            }
            if (TimeOption)
            {
                sw.WriteLine("dispTime= 1");
            }
            else
            {
                sw.WriteLine("dispTime= 0");
            }
            str = "sec=";
            for (i = 0; i < 4; i++)
            {
                str = str + " " + sTimeSet[i].time.ToString();
            }
            sw.WriteLine(str);
            sw.WriteLine("msg1= " + sTimeSet[0].text);
            sw.WriteLine("msg2= " + sTimeSet[1].text);
            sw.WriteLine("msg3= " + sTimeSet[2].text);
            sw.WriteLine("msg4= " + sTimeSet[3].text);
            if (Form2Option)
            {
                sw.WriteLine("SecondWindow= 1");
            }
            else
            {
                sw.WriteLine("SecondWindow= 0");
            }
            sw.WriteLine("Sound= " + SoundIndex.ToString());
            sw.Close();
        }

        private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // The second window is closed along with this one, unless it has already been
            // disposed.
            if (!cForm2.IsDisposed)
            {
                cForm2.Close();
            }
            // Stopping the timer first keeps TimerWork from writing to the second window after it
            // has closed, and from changing state while settings are saved.
            timer1.Enabled = false;
            writeSettings();
            // Playback stops and the pinned buffer is released before the form goes away.
            StopWaveSound();
            // WriteLine adds its own line break after this \n, which leaves a blank line between
            // sessions in the log.
            writeLogs("Terminating\n");
        }

        public void PlayWaveSound(Stream strm)
        {
            // Only one buffer is pinned at a time: any sound still playing is stopped and its
            // handle freed before a new buffer replaces it.
            if (waveBuffer != null)
                StopWaveSound();
            // The whole stream is copied, so the caller may close it as soon as this returns.
            waveBuffer = new byte[strm.Length];

            strm.Read(waveBuffer, 0, waveBuffer.Length);
            // Pinning keeps the array's address fixed while winmm reads it in the background.
            // SND_ASYNC returns at once, so the array stays referenced in waveBuffer until
            // StopWaveSound frees the handle.
            gcHandle = GCHandle.Alloc(waveBuffer, GCHandleType.Pinned);

            PlaySound(gcHandle.AddrOfPinnedObject(), IntPtr.Zero, PlaySoundFlags.SND_MEMORY | PlaySoundFlags.SND_ASYNC);
        }
        public void StopWaveSound()
        {
            // A null waveBuffer means no handle is allocated, so there is nothing to stop or free,
            // and repeated calls do nothing.
            if (waveBuffer == null)
                return;
            // Playback is stopped before the handle is freed, so winmm is no longer reading the
            // memory when it becomes movable.
            PlaySound(IntPtr.Zero, IntPtr.Zero, PlaySoundFlags.SND_PURGE);
            gcHandle.Free();
            waveBuffer = null;
        }
        private void Playsilence()
        {
            Stream strm = Properties.Resources.silence;
            PlayWaveSound(strm);
            strm.Close();
        }
        private void Playtin1()
        {
            Stream strm;
            // SoundIndex 0 and 1 pick two sets; every other value, negatives included, falls to
            // the third, as in Playtin2 and Playtin3.
            switch (SoundIndex)
            {
                case 0:
                    strm = Properties.Resources.poot1;
                    break;
                case 1:
                    strm = Properties.Resources.pipo1;
                    break;
                default:
                    strm = Properties.Resources.teen1;
                    break;
            }
            PlayWaveSound(strm);
            // Closing the resource stream here is fine because PlayWaveSound has already copied
            // its bytes.
            strm.Close();
        }
        private void Playtin2()
        {
            Stream strm;
            switch (SoundIndex)
            {
                case 0:
                    strm = Properties.Resources.poot2;
                    break;
                case 1:
                    strm = Properties.Resources.pipo2;
                    break;
                default:
                    strm = Properties.Resources.teen2;
                    break;
            }
            PlayWaveSound(strm);
            strm.Close();
        }
        private void Playtin3()
        {
            Stream strm;
            switch (SoundIndex)
            {
                case 0:
                    strm = Properties.Resources.poot3;
                    break;
                case 1:
                    strm = Properties.Resources.pipo3;
                    break;
                default:
                    strm = Properties.Resources.teen3;
                    break;
            }
            PlayWaveSound(strm);
            strm.Close();
        }

        private void OnStart(object sender, System.EventArgs e)
        {
            // The start moment becomes OrginTick in milliseconds since midnight. For example,
            // 10:15:30.250 gives ((10*60+15)*60+30)*1000+250 = 36,930,250.
            maindatetime = DateTime.Now;
            OrginTick = (((maindatetime.Hour * 60) + maindatetime.Minute) * 60
                          + maindatetime.Second) * 1000 + maindatetime.Millisecond;
            OldTime = 0;
            CurrentTime = 0;
            runflag = true;
            // Clearing bellstate and calling TimerWork at once shows 00:00 with the start message,
            // and logs it, without waiting for the next tick.
            bellstate = 0;
            TimerWork();
            // With repeat on, the first bell sound also marks each cycle start. Otherwise the
            // silent clip replaces any sound still playing.
            if (RepeatOption)
            {
                Playtin1();
            }
            else
            {
                Playsilence();
            }
        }

        private void OnTick(object sender, System.EventArgs e)
        {
            maindatetime = DateTime.Now;
            // Runs every 20 ms and compares milliseconds since midnight with OrginTick. Before any
            // Start, OrginTick is 0, so the seconds count from midnight and serve only to drive
            // the once-per-second refresh.
            Tick = (((maindatetime.Hour * 60) + maindatetime.Minute) * 60
                          + maindatetime.Second) * 1000 + maindatetime.Millisecond;
            // Crossing midnight makes the difference negative, so one day is added. For a start at
            // 23:59:50 (OrginTick 86,390,000), the tick at 00:00:05 gives 5,000 - 86,390,000 < 0,
            // and 86,405,000 - 86,390,000 is 15 seconds.
            if ((Tick - OrginTick) < 0)
            {
                Tick = Tick + 24 * 60 * 60 * 1000;
            }
            CurTime = (Tick - OrginTick) / 1000;
            // Work is done only when the whole-second value changes, so TimerWork runs about once
            // per second even though ticks come every 20 ms.
            if (CurTime != OldTime)
            {
                OldTime = CurTime;
                if (runflag)
                {
                    CurrentTime = CurTime;
                }
                else
                {
                    // While stopped, the displayed count is held at 0.
                    CurrentTime = 0;
                }
                TimerWork();
            }
        }

        /// <summary>
        /// OrginTick is the cycle start and Tick the current time, both in milliseconds since
        /// midnight. CurTime is the whole seconds between them, OldTime the last second handled and
        /// CurrentTime the count shown (0 when stopped). bellstate is how many bells of the current
        /// cycle have rung, from 0 to 3.
        /// </summary>
        private int OrginTick;
        private int Tick;
        private int CurrentTime;
        private int OldTime;
        private int CurTime;
        private DateTime maindatetime;
        private int bellstate;

        private void TimerWork()
        {
            int i;
            string str;
            string timeStr;
            int n;

            // Minutes are kept to two digits by taking them modulo 100: 3725 seconds gives 62
            // minutes and 5 seconds, "62:05", while 6125 seconds shows "02:05".
            n = (CurrentTime / 60) % 100;
            i = CurrentTime % 60;
            timeStr = n.ToString("D2") + ":" + i.ToString("D2");

            cForm2.writeMainTime(timeStr);
            MainTime.Text = timeStr;
            if (TimeOption)
            {
                // The separator alternates between ':' and '.' with the parity of the wall-clock
                // second, so the clock blinks.
                if (maindatetime.Second % 2 == 0)
                {
                    timeStr = maindatetime.ToString("HH:mm ");
                }
                else
                {
                    timeStr = maindatetime.ToString("HH.mm ");
                }
            }
            else
            {
                timeStr = "";
            }
            // The branches are tried in order, so each later one is reached only after the earlier
            // thresholds are passed. Each bell rings on the first second at or past its time while
            // bellstate is still below its number, so a skipped second does not miss it. Its
            // message then stays for that second and the next three; with the defaults, the first
            // bell rings at 360 and its message shows from 360 to 363.
            if (runflag)
            {
                // Only second 0 logs the start message; seconds 1 to 3 show it without logging.
                if (CurrentTime == 0)
                {
                    str = timeStr + sTimeSet[3].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                    writeLogs( sTimeSet[3].text );
                }
                else if (CurrentTime < 4)
                {
                    str = timeStr + sTimeSet[3].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if (CurrentTime < sTimeSet[0].time)
                {
                    str = timeStr;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if ((sTimeSet[0].time <= CurrentTime) && (bellstate == 0))
                {
                    str = timeStr + sTimeSet[0].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                    bellstate = 1;
                    Playtin1();
                    writeLogs( sTimeSet[0].text );
                }
                else if (CurrentTime < sTimeSet[0].time + 4)
                {
                    str = timeStr + sTimeSet[0].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if (CurrentTime < sTimeSet[1].time)
                {
                    str = timeStr;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if ((sTimeSet[1].time <= CurrentTime) && (bellstate <= 1))
                {
                    str = timeStr + sTimeSet[1].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                    bellstate = 2;
                    Playtin2();
                    writeLogs( sTimeSet[1].text );
                }
                else if (CurrentTime < sTimeSet[1].time + 4)
                {
                    str = timeStr + sTimeSet[1].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if (CurrentTime < sTimeSet[2].time)
                {
                    str = timeStr;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if ((sTimeSet[2].time <= CurrentTime) && (bellstate <= 2))
                {
                    str = timeStr + sTimeSet[2].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                    bellstate = 3;
                    Playtin3();
                    // Without repeat the run ends here. The next tick resets the count to 0 and
                    // takes the clock-only branch.
                    if (!RepeatOption)
                    {
                        runflag = false;
                    }
                    writeLogs( sTimeSet[2].text );
                }
                else if (CurrentTime < sTimeSet[2].time + 4)
                {
                    str = timeStr + sTimeSet[2].text;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if (CurrentTime < sTimeSet[3].time)
                {
                    str = timeStr;
                    cForm2.writeComment(str);
                    Comment.Text = str;
                }
                else if (sTimeSet[3].time <= CurrentTime)
                {
                    // Moving OrginTick forward by the cycle length makes the following seconds
                    // count from 0 again; 650 seconds adds 650,000 ms. A sum past one day is
                    // brought back under it, to match the wrap in OnTick.
                    OrginTick = OrginTick + sTimeSet[3].time * 1000;
                    if ((OrginTick) > 24 * 60 * 60 * 1000)
                    {
                        OrginTick = OrginTick - 24 * 60 * 60 * 1000;
                    }
                    OldTime = 0;
                    CurrentTime = 0;
                    bellstate = 0;
                    // This nested call takes the CurrentTime 0 branch, so it shows and logs the
                    // start message without recursing again.
                    TimerWork();
                    Playtin1();
                }
            }
            else
            {
                // When stopped, only the clock is shown, or an empty line when TimeOption is off.
                str = timeStr;
                cForm2.writeComment(str);
                Comment.Text = str;
            }
        }

        private void OnStop(object sender, System.EventArgs e)
        {
            // Only the flag is cleared. OnTick then holds the count at 0, and OnStart resets
            // bellstate for the next run.
            runflag = false;
            writeLogs("stopping");
        }
        private void OnAbout(object sender, System.EventArgs e)
        {
            cForm4 = new Form4();
            // Disposed explicitly for the same reason as the dialog in OnConfigure.
            cForm4.ShowDialog();
            cForm4.Dispose();
        }
        public void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // KeyPreview is set, so these keys reach the form even when a button has focus; F1 and
            // F2 act like Start and Stop.
            if (e.KeyCode == Keys.F1)
            {
                this.OnStart(sender, e);
            }
            else if (e.KeyCode == Keys.F2)
            {
                this.OnStop(sender, e);
            }
            // A separate check, so Escape leaves full screen only when full screen is on.
            if (FullScreenMode && e.KeyCode == Keys.Escape)
            {
                OnToNormalScreen(sender, e);
            }
        }

        private void setLogFileName()
        {
            LogFileName = Application.StartupPath + "\\Log.txt";
        }

        private void writeLogs(string log)
        {
            // The file is opened in append mode and closed on every call. The timestamp uses
            // DateTime's default format for the current culture.
            StreamWriter sw = new StreamWriter(LogFileName, true, Encoding.GetEncoding("Shift_JIS"));
            string str;

            str = System.DateTime.Now + ": " + log;
            sw.WriteLine(str);

            sw.Close();
        }

        private void OnResize(object sender, System.EventArgs e)
        {
            // Resize also fires for size changes made by code, such as the full-screen switch, so
            // the layout follows those changes as well.
            setFontandPosition();
        }

        private void OnResizeEnd(object sender, System.EventArgs e)
        {
            setFontandPosition();
        }

        private void OnDoubleClicked(object sender, System.EventArgs e)
        {
            // Wired to the panel and both labels, so a double-click anywhere on the display
            // toggles full screen.
            if (FullScreenMode)
            {
                OnToNormalScreen(sender, e);
            }
            else
            {
                OnToFullScreen(sender, e);
            }
        }
        private void OnToFullScreen(object sender, System.EventArgs e)
        {
            ToFullScreen();
            // Only the menu item for the other mode is shown, so the context menu offers one
            // action at a time.
            全画面表示ToolStripMenuItem.Visible = false;
            小さなサイズに戻すToolStripMenuItem.Visible = true;
        }
        private void OnToNormalScreen(object sender, System.EventArgs e)
        {
            ToNormalScreen();
            全画面表示ToolStripMenuItem.Visible = true;
            小さなサイズに戻すToolStripMenuItem.Visible = false;
        }
    }
}
