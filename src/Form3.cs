/*
 * Settings dialog for a chime schedule of four timed entries, each with minutes, seconds and a
 * message, plus repeat, clock display, second window and sound options. OnLoad copies the values
 * from the Form1 object held in pointer into the controls, and OnOk writes them back. Cancel
 * discards them. OnReadFile and OnWriteFile exchange the same values with a Shift_JIS text file of
 * "key= value" lines; loading changes only the controls until OK is pressed. The three preview
 * buttons choose a sound stream by list index and play it from a pinned byte array through winmm
 * PlaySound. waveBuffer and gcHandle hold the one preview that may be playing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Timeman.Properties;

namespace Timeman
{
   /// <summary>
   ///    スケジュール設定画面
   /// </summary>
   public class Form3 : System.Windows.Forms.Form
   {
      /// <summary>
      /// コンポーネントの状態を保持
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.Label label3;
      private System.Windows.Forms.Label label4;
      private System.Windows.Forms.NumericUpDown R1M;
      private System.Windows.Forms.NumericUpDown R1S;
      private System.Windows.Forms.NumericUpDown R2S;
      private System.Windows.Forms.NumericUpDown R2M;
      private System.Windows.Forms.NumericUpDown R3S;
      private System.Windows.Forms.NumericUpDown R3M;
      private System.Windows.Forms.NumericUpDown R4S;
      private System.Windows.Forms.NumericUpDown R4M;
      private System.Windows.Forms.CheckBox RepeatOption;
      private System.Windows.Forms.CheckBox TimeOption;
      private System.Windows.Forms.TextBox R1Msg;
      private System.Windows.Forms.TextBox R2Msg;
      private System.Windows.Forms.TextBox R3Msg;
      private System.Windows.Forms.TextBox R4Msg;
      private System.Windows.Forms.Button Ok;
      private System.Windows.Forms.Button Cancel;
      private System.Windows.Forms.Button WriteFile;
      private System.Windows.Forms.Button ReadFile;
      private System.Windows.Forms.Label label5;
      //((---クラスのポインタを受信する宣言
      public Form1 pointer;
      private System.Windows.Forms.CheckBox SecondWindowOption;
      private System.Windows.Forms.ListBox listBox1;
      private System.Windows.Forms.Label label6;
      private System.Windows.Forms.Button Bell1;
      private System.Windows.Forms.Button Bell2;
      private System.Windows.Forms.Button Bell3;
      private System.Windows.Forms.Label label7;

      // メモリ上のWAVEの再生に使用する
      public enum PlaySoundFlags
      {
          SND_SYNC        = 0x0000,   /* play synchronously (default) */
          SND_ASYNC       = 0x0001,   /* play asynchronously */
          SND_NODEFAULT   = 0x0002,   /* silence (!default) if sound not found */
          SND_MEMORY      = 0x0004,   /* pszSound points to a memory file */
          SND_LOOP        = 0x0008,   /* loop the sound until next sndPlaySound */
          SND_NOSTOP      = 0x0010,   /* don't stop any currently playing sound */
          SND_NOWAIT      = 0x00002000, /* don't wait if the driver is busy */
          SND_ALIAS       = 0x00010000, /* name is a registry alias */
          SND_ALIAS_ID    = 0x00110000, /* alias is a predefined id */
          SND_FILENAME    = 0x00020000, /* name is file name */
          SND_RESOURCE    = 0x00040004, /* name is resource name or atom */
          SND_PURGE       = 0x40,  /* purge non-static events for task */
          SND_APPLICATION = 0x80,  /* look for application specific association */
      }

      /// <summary>
      /// A non-null waveBuffer means gcHandle currently pins it. StopWaveSound releases both
      /// together.
      /// </summary>
      GCHandle gcHandle;
      byte[] waveBuffer = null;

      /// <summary>
      /// The sound argument is a raw pointer because the sound is passed as WAV bytes in memory
      /// rather than as a file name. hmod is always IntPtr.Zero here.
      /// </summary>
      [DllImport("winmm.dll", EntryPoint = "PlaySound")]
      private static extern bool PlaySound(IntPtr pszSound, IntPtr hmod, PlaySoundFlags fdwSound);

      /// <summary>
      /// 使用しているすべてのリソースをクリーンアップします。
      /// </summary>
      protected override void Dispose(bool disposing)
      {
          // The nested if has no braces, so only the container is tied to disposing. StopWaveSound
          // and base.Dispose run on every call.
          if (disposing)
              if (components != null)
                  components.Dispose();
          // A preview may still be playing; stopping it also frees its pinned buffer.
          StopWaveSound();
          base.Dispose(disposing);
      }

      #region コンポーネント デザイナで生成されたコード
      /// <summary>
      /// デザイナ サポートに必要なメソッドです。
      /// このメソッドの内容をコード エディタで変更しないでください。
      /// </summary>
      private void InitializeComponent()
      {
          label1 = new Label();
          label2 = new Label();
          label3 = new Label();
          label4 = new Label();
          label5 = new Label();
          R1M = new NumericUpDown();
          R1S = new NumericUpDown();
          R2S = new NumericUpDown();
          R2M = new NumericUpDown();
          R3S = new NumericUpDown();
          R3M = new NumericUpDown();
          R4S = new NumericUpDown();
          R4M = new NumericUpDown();
          RepeatOption = new CheckBox();
          TimeOption = new CheckBox();
          R1Msg = new TextBox();
          R2Msg = new TextBox();
          R3Msg = new TextBox();
          R4Msg = new TextBox();
          Ok = new Button();
          Cancel = new Button();
          WriteFile = new Button();
          ReadFile = new Button();
          SecondWindowOption = new CheckBox();
          listBox1 = new ListBox();
          label6 = new Label();
          Bell1 = new Button();
          Bell2 = new Button();
          Bell3 = new Button();
          label7 = new Label();
          ((ISupportInitialize)R1M).BeginInit();
          ((ISupportInitialize)R1S).BeginInit();
          ((ISupportInitialize)R2S).BeginInit();
          ((ISupportInitialize)R2M).BeginInit();
          ((ISupportInitialize)R3S).BeginInit();
          ((ISupportInitialize)R3M).BeginInit();
          ((ISupportInitialize)R4S).BeginInit();
          ((ISupportInitialize)R4M).BeginInit();
          SuspendLayout();
          // 
          // label1
          // 
          label1.AutoSize = true;
          label1.Location = new Point(92, 8);
          label1.Name = "label1";
          label1.Size = new Size(154, 12);
          label1.TabIndex = 0;
          label1.Text = "分　　　　秒　　　　　　メッセージ";
          // 
          // label2
          // 
          label2.AutoSize = true;
          label2.Location = new Point(13, 24);
          label2.Name = "label2";
          label2.Size = new Size(29, 12);
          label2.TabIndex = 1;
          label2.Text = "一鈴";
          // 
          // label3
          // 
          label3.AutoSize = true;
          label3.Location = new Point(13, 47);
          label3.Name = "label3";
          label3.Size = new Size(29, 12);
          label3.TabIndex = 2;
          label3.Text = "二鈴";
          // 
          // label4
          // 
          label4.AutoSize = true;
          label4.Location = new Point(12, 69);
          label4.Name = "label4";
          label4.Size = new Size(61, 12);
          label4.TabIndex = 3;
          label4.Text = "三鈴(終了)";
          // 
          // label5
          // 
          label5.AutoSize = true;
          label5.Location = new Point(12, 114);
          label5.Name = "label5";
          label5.Size = new Size(41, 12);
          label5.TabIndex = 4;
          label5.Text = "次開始";
          // 
          // R1M
          // 
          R1M.Location = new Point(82, 22);
          R1M.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
          R1M.Name = "R1M";
          R1M.Size = new Size(42, 19);
          R1M.TabIndex = 7;
          R1M.TextAlign = HorizontalAlignment.Center;
          // 
          // R1S
          // 
          R1S.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
          R1S.Location = new Point(130, 22);
          R1S.Maximum = new decimal(new int[] {
            55,
            0,
            0,
            0});
          R1S.Name = "R1S";
          R1S.Size = new Size(42, 19);
          R1S.TabIndex = 8;
          R1S.TextAlign = HorizontalAlignment.Center;
          // 
          // R2S
          // 
          R2S.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
          R2S.Location = new Point(130, 45);
          R2S.Maximum = new decimal(new int[] {
            55,
            0,
            0,
            0});
          R2S.Name = "R2S";
          R2S.Size = new Size(42, 19);
          R2S.TabIndex = 10;
          R2S.TextAlign = HorizontalAlignment.Center;
          // 
          // R2M
          // 
          R2M.Location = new Point(82, 45);
          R2M.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
          R2M.Name = "R2M";
          R2M.Size = new Size(42, 19);
          R2M.TabIndex = 9;
          R2M.TextAlign = HorizontalAlignment.Center;
          // 
          // R3S
          // 
          R3S.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
          R3S.Location = new Point(130, 67);
          R3S.Maximum = new decimal(new int[] {
            55,
            0,
            0,
            0});
          R3S.Name = "R3S";
          R3S.Size = new Size(42, 19);
          R3S.TabIndex = 12;
          R3S.TextAlign = HorizontalAlignment.Center;
          // 
          // R3M
          // 
          R3M.Location = new Point(82, 67);
          R3M.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
          R3M.Name = "R3M";
          R3M.Size = new Size(42, 19);
          R3M.TabIndex = 11;
          R3M.TextAlign = HorizontalAlignment.Center;
          // 
          // R4S
          // 
          R4S.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
          R4S.Location = new Point(129, 112);
          R4S.Maximum = new decimal(new int[] {
            55,
            0,
            0,
            0});
          R4S.Name = "R4S";
          R4S.Size = new Size(42, 19);
          R4S.TabIndex = 14;
          R4S.TextAlign = HorizontalAlignment.Center;
          // 
          // R4M
          // 
          R4M.Location = new Point(81, 112);
          R4M.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
          R4M.Name = "R4M";
          R4M.Size = new Size(42, 19);
          R4M.TabIndex = 13;
          R4M.TextAlign = HorizontalAlignment.Center;
          // 
          // RepeatOption
          // 
          RepeatOption.AutoSize = true;
          RepeatOption.Cursor = Cursors.Hand;
          RepeatOption.Location = new Point(15, 92);
          RepeatOption.Name = "RepeatOption";
          RepeatOption.Size = new Size(108, 16);
          RepeatOption.TabIndex = 15;
          RepeatOption.Text = "繰り返しオプション";
          RepeatOption.UseVisualStyleBackColor = true;
          RepeatOption.Click += new System.EventHandler(OnClickRepeatOption);
          // 
          // TimeOption
          // 
          TimeOption.AutoSize = true;
          TimeOption.Cursor = Cursors.Hand;
          TimeOption.Location = new Point(14, 192);
          TimeOption.Name = "TimeOption";
          TimeOption.Size = new Size(115, 16);
          TimeOption.TabIndex = 16;
          TimeOption.Text = "時刻表示オプション";
          TimeOption.UseVisualStyleBackColor = true;
          // 
          // R1Msg
          // 
          R1Msg.Location = new Point(183, 23);
          R1Msg.Name = "R1Msg";
          R1Msg.Size = new Size(100, 19);
          R1Msg.TabIndex = 17;
          // 
          // R2Msg
          // 
          R2Msg.Location = new Point(183, 46);
          R2Msg.Name = "R2Msg";
          R2Msg.Size = new Size(100, 19);
          R2Msg.TabIndex = 18;
          // 
          // R3Msg
          // 
          R3Msg.Location = new Point(183, 68);
          R3Msg.Name = "R3Msg";
          R3Msg.Size = new Size(100, 19);
          R3Msg.TabIndex = 19;
          // 
          // R4Msg
          // 
          R4Msg.Location = new Point(184, 112);
          R4Msg.Name = "R4Msg";
          R4Msg.Size = new Size(100, 19);
          R4Msg.TabIndex = 20;
          // 
          // Ok
          // 
          Ok.Cursor = Cursors.Hand;
          Ok.Location = new Point(214, 266);
          Ok.Name = "Ok";
          Ok.Size = new Size(70, 23);
          Ok.TabIndex = 21;
          Ok.Text = "Ok";
          Ok.UseVisualStyleBackColor = true;
          Ok.Click += new System.EventHandler(OnOk);
          // 
          // Cancel
          // 
          Cancel.Cursor = Cursors.Hand;
          Cancel.Location = new Point(129, 266);
          Cancel.Name = "Cancel";
          Cancel.Size = new Size(70, 23);
          Cancel.TabIndex = 22;
          Cancel.Text = "キャンセル";
          Cancel.UseVisualStyleBackColor = true;
          Cancel.Click += new System.EventHandler(OnCancel);
          // 
          // WriteFile
          // 
          WriteFile.Cursor = Cursors.Hand;
          WriteFile.Location = new Point(82, 237);
          WriteFile.Name = "WriteFile";
          WriteFile.Size = new Size(99, 23);
          WriteFile.TabIndex = 23;
          WriteFile.Text = "ファイル保存";
          WriteFile.UseVisualStyleBackColor = true;
          WriteFile.Click += new System.EventHandler(OnWriteFile);
          // 
          // ReadFile
          // 
          ReadFile.Cursor = Cursors.Hand;
          ReadFile.Location = new Point(184, 237);
          ReadFile.Name = "ReadFile";
          ReadFile.Size = new Size(99, 23);
          ReadFile.TabIndex = 24;
          ReadFile.Text = "ファイル読込";
          ReadFile.UseVisualStyleBackColor = true;
          ReadFile.Click += new System.EventHandler(OnReadFile);
          // 
          // SecondWindowOption
          // 
          SecondWindowOption.AutoSize = true;
          SecondWindowOption.Cursor = Cursors.Hand;
          SecondWindowOption.Location = new Point(14, 214);
          SecondWindowOption.Name = "SecondWindowOption";
          SecondWindowOption.Size = new Size(127, 16);
          SecondWindowOption.TabIndex = 25;
          SecondWindowOption.Text = "二画面表示オプション";
          SecondWindowOption.UseVisualStyleBackColor = true;
          // 
          // listBox1
          // 
          listBox1.Cursor = Cursors.Hand;
          listBox1.FormattingEnabled = true;
          listBox1.ItemHeight = 12;
          listBox1.Items.AddRange(new object[] {
            "ポーン",
            "ピポー",
            "チーン"});
          listBox1.Location = new Point(63, 146);
          listBox1.Name = "listBox1";
          listBox1.Size = new Size(75, 40);
          listBox1.TabIndex = 26;
          // 
          // label6
          // 
          label6.AutoSize = true;
          label6.Location = new Point(14, 148);
          label6.Name = "label6";
          label6.Size = new Size(41, 12);
          label6.TabIndex = 27;
          label6.Text = "音選択";
          // 
          // Bell1
          // 
          Bell1.Cursor = Cursors.Hand;
          Bell1.Location = new Point(148, 163);
          Bell1.Name = "Bell1";
          Bell1.Size = new Size(40, 22);
          Bell1.TabIndex = 28;
          Bell1.Text = "一鈴";
          Bell1.UseVisualStyleBackColor = true;
          Bell1.Click += new System.EventHandler(OnClickBell1);
          // 
          // Bell2
          // 
          Bell2.Cursor = Cursors.Hand;
          Bell2.Location = new Point(196, 163);
          Bell2.Name = "Bell2";
          Bell2.Size = new Size(40, 22);
          Bell2.TabIndex = 29;
          Bell2.Text = "二鈴";
          Bell2.UseVisualStyleBackColor = true;
          Bell2.Click += new System.EventHandler(OnClickBell2);
          // 
          // Bell3
          // 
          Bell3.Cursor = Cursors.Hand;
          Bell3.Location = new Point(244, 163);
          Bell3.Name = "Bell3";
          Bell3.Size = new Size(40, 22);
          Bell3.TabIndex = 30;
          Bell3.Text = "三鈴";
          Bell3.UseVisualStyleBackColor = true;
          Bell3.Click += new System.EventHandler(OnClickBell3);
          // 
          // label7
          // 
          label7.AutoSize = true;
          label7.Location = new Point(185, 147);
          label7.Name = "label7";
          label7.Size = new Size(56, 12);
          label7.TabIndex = 31;
          label7.Text = "試聴ボタン";
          // 
          // Form3
          // 
          AutoScaleDimensions = new SizeF(6F, 12F);
          AutoScaleMode = AutoScaleMode.Font;
          ClientSize = new Size(295, 300);
          ControlBox = false;
          Controls.Add(label7);
          Controls.Add(Bell3);
          Controls.Add(Bell2);
          Controls.Add(Bell1);
          Controls.Add(label6);
          Controls.Add(listBox1);
          Controls.Add(SecondWindowOption);
          Controls.Add(ReadFile);
          Controls.Add(WriteFile);
          Controls.Add(Cancel);
          Controls.Add(Ok);
          Controls.Add(R4Msg);
          Controls.Add(R3Msg);
          Controls.Add(R2Msg);
          Controls.Add(R1Msg);
          Controls.Add(TimeOption);
          Controls.Add(RepeatOption);
          Controls.Add(R4S);
          Controls.Add(R4M);
          Controls.Add(R3S);
          Controls.Add(R3M);
          Controls.Add(R2S);
          Controls.Add(R2M);
          Controls.Add(R1S);
          Controls.Add(R1M);
          Controls.Add(label5);
          Controls.Add(label4);
          Controls.Add(label3);
          Controls.Add(label2);
          Controls.Add(label1);
          FormBorderStyle = FormBorderStyle.FixedDialog;
          Name = "Form3";
          Text = "TimeMan スケジュール・メッセージ設定　";
          Load += new System.EventHandler(OnLoad);
          ((ISupportInitialize)R1M).EndInit();
          ((ISupportInitialize)R1S).EndInit();
          ((ISupportInitialize)R2S).EndInit();
          ((ISupportInitialize)R2M).EndInit();
          ((ISupportInitialize)R3S).EndInit();
          ((ISupportInitialize)R3M).EndInit();
          ((ISupportInitialize)R4S).EndInit();
          ((ISupportInitialize)R4M).EndInit();
          ResumeLayout(false);
          PerformLayout();

      }
      #endregion
      /// <summary>
      /// Only builds the controls; values are filled in later by OnLoad.
      /// </summary>
      public Form3()
      {
         //
         // Windows フォーム デザイナ サポートに必要です。
         //
         InitializeComponent();

      }

      ///<summary>
      ///Formが読み込まれたとき、変数を参照して初期値を設定している。
      ///また、グレイアウトの処理追加。
      /// </summary>
      private void OnLoad(object sender, EventArgs e)
      {
         RepeatOption.Checked= pointer.RepeatOption;
         TimeOption.Checked= pointer.TimeOption;
         SecondWindowOption.Checked= pointer.Form2Option;
         // Stored times are whole seconds and are split into minutes and seconds, e.g. 125 gives 2
         // min 5 s. Each value is held to the control's range, 0 to 1000 for minutes and 0 to 55
         // for seconds, so a time the dialog cannot show does not stop the load.
         SetTimeField(R1M, pointer.sTimeSet[0].time/60);
         SetTimeField(R1S, pointer.sTimeSet[0].time%60);
         SetTimeField(R2M, pointer.sTimeSet[1].time/60);
         SetTimeField(R2S, pointer.sTimeSet[1].time%60);
         SetTimeField(R3M, pointer.sTimeSet[2].time/60);
         SetTimeField(R3S, pointer.sTimeSet[2].time%60);
         SetTimeField(R4M, pointer.sTimeSet[3].time/60);
         // Negative stored times give negative quotient and remainder, which clamp to 0. A value
         // of 119 gives 1 minute and 59 seconds, and the seconds clamp to 55.
         SetTimeField(R4S, pointer.sTimeSet[3].time%60);
         R1Msg.Text= pointer.sTimeSet[0].text;
         R2Msg.Text= pointer.sTimeSet[1].text;
         R3Msg.Text= pointer.sTimeSet[2].text;
         R4Msg.Text= pointer.sTimeSet[3].text;
         SetSoundIndex(pointer.SoundIndex);

         // The fourth row is editable only while repeat is checked. This same line appears in
         // OnClickRepeatOption and OnReadFile and must stay in step with them.
         R4M.Enabled= R4S.Enabled= RepeatOption.Checked;
      }
      /// <summary>
      /// Sets a minute or second field from a stored time, held to the field's range.
      /// </summary>
      private static void SetTimeField(NumericUpDown field, int value)
      {
         // The decimal overloads of Math.Min and Math.Max are used because Minimum and Maximum are
         // decimal. Setting Value outside that range would throw.
         field.Value= Math.Max(field.Minimum, Math.Min(field.Maximum, value));
      }
      /// <summary>
      /// Selects a stored sound. An index outside the list selects nothing, which plays the third
      /// set, as the stored value itself does in Form1.
      /// </summary>
      private void SetSoundIndex(int index)
      {
         // -1 is allowed because it clears the selection. Any other index outside 0 to Count-1 is
         // mapped to -1, since assigning it directly would throw; with three items, 5 becomes -1.
         listBox1.SelectedIndex= (-1 <= index && index < listBox1.Items.Count) ? index : -1;
      }
      /// <summary>
      /// OKボタンが押されたとき、画面の設定値を変数に書き込んでいる。
      /// </summary>
      private void OnOk(object sender, EventArgs e)
      {
         pointer.RepeatOption= RepeatOption.Checked;
         pointer.TimeOption= TimeOption.Checked;
         pointer.Form2Option= SecondWindowOption.Checked;

         // The controls already enforce their ranges, so no checks are needed here. Two minutes
         // and five seconds are stored as 125. TimeSet is a struct, so this field write changes
         // the stored element only because the indexer yields a variable, as an array's does.
         pointer.sTimeSet[0].time= (int)(R1M.Value*60+R1S.Value);
         pointer.sTimeSet[1].time= (int)(R2M.Value*60+R2S.Value);
         pointer.sTimeSet[2].time= (int)(R3M.Value*60+R3S.Value);
         pointer.sTimeSet[3].time= (int)(R4M.Value*60+R4S.Value);
         pointer.sTimeSet[0].text= R1Msg.Text;
         pointer.sTimeSet[1].text= R2Msg.Text;
         pointer.sTimeSet[2].text= R3Msg.Text;
         pointer.sTimeSet[3].text= R4Msg.Text;
         // -1 is stored when no sound is selected.
         pointer.SoundIndex = listBox1.SelectedIndex;

          // ControlBox is false, so Ok and Cancel are the visible ways to close the dialog.
          Close();
      }
      /// <summary>
      /// 繰り返しオプションがクリックされたときのイベントで、グレイアウトの処理。
      /// </summary>
      private void OnClickRepeatOption(object sender, EventArgs e)
      {
         R4M.Enabled= R4S.Enabled= RepeatOption.Checked;
      }

      /// <summary>
      /// キャンセルボタンが押されたとき、Formを閉じる。
      /// </summary>
      private void OnCancel(object sender, EventArgs e)
      {
          // Leaves pointer untouched, which also discards any values read from a file.
          Close();
      }
      /// <summary>
      /// Scans the file line by line. Each key is matched anywhere in the line, tested in the order
      /// of this chain, and the first match wins. Keys that are absent leave their controls as they
      /// were.
      /// </summary>
      private void OnReadFile(object sender, EventArgs e)
      {
        OpenFileDialog openFileDialog1 = new OpenFileDialog();
        openFileDialog1.FileName = "setting1.txt";
        openFileDialog1.InitialDirectory = Application.StartupPath;
        openFileDialog1.Filter = "設定ファイル(*.txt)|*.txt;*.text|すべてのファイル(*.*)|*.*" ;
        openFileDialog1.FilterIndex = 1;
        openFileDialog1.Title = "開くファイルを選択してください";
        openFileDialog1.RestoreDirectory = true;
        openFileDialog1.CheckFileExists = true;
        openFileDialog1.CheckPathExists = true;

        if( openFileDialog1.ShowDialog() == DialogResult.OK ) {
            using (StreamReader sr = new StreamReader(openFileDialog1.FileName,System.Text.Encoding.GetEncoding("Shift_JIS")))
            {
                string str, strtemp;
                int temp;
                int[] sec_temp = new int[4];
                while( (str=sr.ReadLine()) != null ) 
                {
                    if ( 0 <= str.IndexOf("repeat=") ) {
                        // Replace removes the key and leaves the value with a leading space, e.g.
                        // "repeat= 1" becomes " 1". int.Parse accepts the surrounding whitespace.
                        strtemp = str.Replace("repeat=","");
                        try{ temp = int.Parse( strtemp ); }catch{ temp = 0; }
                        // Only the value 1 checks the box; any other number, or text that does not
                        // parse, unchecks it.
                        RepeatOption.Checked = ( temp == 1 );

                    } else if ( 0 <= str.IndexOf("dispTime=") ) {
                        strtemp = str.Replace("dispTime=","");
                        try{ temp = int.Parse( strtemp ); }catch{ temp = 0; }
                        TimeOption.Checked = ( temp == 1 );

                    } else if ( 0 <= str.IndexOf("SecondWindow=") ) {
                        strtemp = str.Replace("SecondWindow=","");
                        try{ temp = int.Parse( strtemp ); }catch{ temp = 0; }
                        SecondWindowOption.Checked = ( temp == 1 );

                    } else if ( 0 <= str.IndexOf("Sound=") ) {
                        strtemp = str.Replace("Sound=","");
                        try{ temp = int.Parse( strtemp ); }catch{ temp = 0; }
                        // An unparsable value becomes 0 and selects the first sound. Out-of-range
                        // numbers pass through SetSoundIndex.
                        SetSoundIndex(temp);

                    } else if ( 0 <= str.IndexOf("sec=") ) {
                        strtemp = str.Replace("sec=","");
                        strtemp = strtemp.Trim();
                        // "sec= 125 300 600 60" trims to "125 300 600 60" and splits into four
                        // seconds values. Splitting on a single space makes a double space yield
                        // an empty entry.
                        string [] strsplit = strtemp.Split(' ');
                        int i;
                        for (i=0; i<4; i++) {
                            // The catch covers both a value that does not parse and a line with
                            // fewer than four entries, so each missing or bad entry becomes 0.
                            try{ sec_temp[i] = int.Parse( strsplit[i] ); }catch{ sec_temp[i] = 0; }
                        }
                        // The same minute and second split as in OnLoad applies here, held to the
                        // same control ranges.
                        SetTimeField(R1M, sec_temp[0]/60);
                        SetTimeField(R1S, sec_temp[0]%60);
                        SetTimeField(R2M, sec_temp[1]/60);
                        SetTimeField(R2S, sec_temp[1]%60);
                        SetTimeField(R3M, sec_temp[2]/60);
                        SetTimeField(R3S, sec_temp[2]%60);
                        SetTimeField(R4M, sec_temp[3]/60);
                        SetTimeField(R4S, sec_temp[3]%60);

                    } else if ( 0 <= str.IndexOf("msg1=") ) {
                        strtemp = str.Replace("msg1=","");
						// Trim drops the space that OnWriteFile puts after the key, and also any
						// spaces at the ends of the message itself.
						R1Msg.Text = strtemp.Trim();
                    } else if ( 0 <= str.IndexOf("msg2=") ) {
                        strtemp = str.Replace("msg2=","");
						R2Msg.Text = strtemp.Trim();
                    } else if ( 0 <= str.IndexOf("msg3=") ) {
                        strtemp = str.Replace("msg3=","");
						R3Msg.Text = strtemp.Trim();
                    } else if ( 0 <= str.IndexOf("msg4=") ) {
                        strtemp = str.Replace("msg4=","");
						R4Msg.Text = strtemp.Trim();
                    }
                }
                sr.Close();
            }
            // Setting Checked from code does not raise Click, so OnClickRepeatOption does not run
            // and the enabled state is refreshed here.
            R4M.Enabled= R4S.Enabled= RepeatOption.Checked;
        }
      }

      /// <summary>
      /// Writes every setting in a fixed order in the "key= value" form that OnReadFile parses.
      /// Times are written as whole seconds.
      /// </summary>
      private void OnWriteFile(object sender, EventArgs e)
      {
        SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        saveFileDialog1.FileName = "setting1.txt";
        saveFileDialog1.InitialDirectory = Application.StartupPath;
        saveFileDialog1.Filter = "設定ファイル(*.txt)|*.txt" ;
        saveFileDialog1.FilterIndex = 1;
        saveFileDialog1.Title = "開くファイルを選択してください";
        saveFileDialog1.RestoreDirectory = true;
        if( saveFileDialog1.ShowDialog() == DialogResult.OK ) {
            // The false argument overwrites the file rather than appending.
            StreamWriter sw = new StreamWriter(saveFileDialog1.FileName,false,System.Text.Encoding.GetEncoding("Shift_JIS"));
            if ( RepeatOption.Checked ) {
                sw.WriteLine("repeat= 1");
            } else {
                sw.WriteLine("repeat= 0");
            }
            if ( TimeOption.Checked ) {
                sw.WriteLine("dispTime= 1");
            } else {
                sw.WriteLine("dispTime= 0");
            }
            // The first value is appended with a leading space, giving e.g. "sec= 125 300 600 60",
            // which matches what OnReadFile splits.
            string s_temp = "sec=";
            int sec_temp = (int)R1M.Value*60+(int)R1S.Value;
            s_temp += " " + sec_temp.ToString();
            sec_temp = (int)R2M.Value*60+(int)R2S.Value;
            s_temp += " " + sec_temp.ToString();
            sec_temp = (int)R3M.Value*60+(int)R3S.Value;
            s_temp += " " + sec_temp.ToString();
            sec_temp = (int)R4M.Value*60+(int)R4S.Value;
            s_temp += " " + sec_temp.ToString();
            sw.WriteLine(s_temp);
            sw.WriteLine("msg1= " + R1Msg.Text);
            sw.WriteLine("msg2= " + R2Msg.Text);
            sw.WriteLine("msg3= " + R3Msg.Text);
            sw.WriteLine("msg4= " + R4Msg.Text);
            if ( SecondWindowOption.Checked ) {
                sw.WriteLine("SecondWindow= 1");
            } else {
                sw.WriteLine("SecondWindow= 0");
            }
			// Writes -1 when nothing is selected; reading it back through SetSoundIndex clears the
			// selection again.
			sw.WriteLine("Sound= " + listBox1.SelectedIndex.ToString());

            sw.Close();
        }
      }

        /// <summary>
        /// Previews the first chime of the selected sound set.
        /// </summary>
        private void OnClickBell1(object sender, EventArgs e)
        {
            Playtin1();
        }

        /// <summary>
        /// Previews the second chime of the selected sound set.
        /// </summary>
        private void OnClickBell2(object sender, EventArgs e)
        {
            Playtin2();
        }

        /// <summary>
        /// Previews the third chime of the selected sound set.
        /// </summary>
        private void OnClickBell3(object sender, EventArgs e)
        {
            Playtin3();
        }

        /// <summary>
        /// Copies the stream's bytes into a new array and pins it so the garbage collector cannot
        /// move it while PlaySound reads it asynchronously. The buffer stays pinned until
        /// StopWaveSound runs, which also happens when the next preview starts or the form is
        /// disposed. The stream must support Length.
        /// </summary>
        public void PlayWaveSound(Stream strm)
        {
            // 現在再生中のメモリ上のWAVEファイルがあれば停止
            if (waveBuffer != null)
            {
                StopWaveSound();
            }

            // 配列を初期化してストリームの中身をコピー 
            waveBuffer = new byte[strm.Length];
            strm.Read(waveBuffer, 0, waveBuffer.Length);

            // 配列のメモリ位置を固定化
            gcHandle = GCHandle.Alloc(waveBuffer, GCHandleType.Pinned);

            // 音声を再生する 
            // メモリ上に確保した音声を再生するため、SND_MEMORYは必須 
            // ASYNCは、非同期再生のためにつけている 
            PlaySound(gcHandle.AddrOfPinnedObject(), IntPtr.Zero, PlaySoundFlags.SND_MEMORY | PlaySoundFlags.SND_ASYNC); 
        }

        // 音声停止
        public void StopWaveSound()
        {
            // 音声再生のキャンセル
            if (waveBuffer == null) return;
            // Playback is stopped before the handle is freed, so the sound system is no longer
            // reading the buffer when it becomes movable.
            PlaySound(IntPtr.Zero, IntPtr.Zero, PlaySoundFlags.SND_PURGE);

            // メモリ確保開放
            gcHandle.Free();
            // Clearing the field makes a second call return early, so the handle is never freed
            // twice.
            waveBuffer = null;
        }

        // どの音を再生するかを決める
        private void Playtin1()
        {
            // Index 0 chooses poot1 and 1 chooses pipo1. Every other value, including -1 for no
            // selection, chooses teen1.
            Stream strm;

            switch ( listBox1.SelectedIndex )
            {
            case 0:
               strm = Resources.poot1;
               break;
            case 1:
               strm = Resources.pipo1;
               break;
            default:
               strm = Resources.teen1;
               break;
            }

            PlayWaveSound(strm);
            // Closing is possible right away because PlayWaveSound has already copied the bytes.
            strm.Close();
        }

        /// <summary>
        /// Same as Playtin1, using the second stream of each set.
        /// </summary>
        private void Playtin2()
        {
            Stream strm;

            switch ( listBox1.SelectedIndex )
            {
            case 0:
               strm = Resources.poot2;
               break;
            case 1:
               strm = Resources.pipo2;
               break;
            default:
               strm = Resources.teen2;
               break;
            }

            PlayWaveSound(strm);
            strm.Close();
        }

        /// <summary>
        /// Same as Playtin1, using the third stream of each set.
        /// </summary>
        private void Playtin3()
        {
            Stream strm;

            switch ( listBox1.SelectedIndex )
            {
            case 0:
               strm = Resources.poot3;
               break;
            case 1:
               strm = Resources.pipo3;
               break;
            default:
               strm = Resources.teen3;
               break;
            }

            PlayWaveSound(strm);
            strm.Close();
        }
    }

	/// <summary>
	/// チャイムの設定値
	/// </summary>
    public struct TimeSet
    {
        /// <summary>
        /// Whole seconds, which the dialog shows split into minutes and seconds.
        /// </summary>
        public int    time;  // 再生時刻
        public string text;  // 再生メッセージ

        /// <summary>
        /// Sets both fields from the arguments.
        /// </summary>
        public TimeSet(int t, string s)
        {
            time = t;
            text = s;
        }
    }
}
