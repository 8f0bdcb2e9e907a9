using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.Xml.Linq;
using System.Text;

namespace CallAccountingSystem
{
	public class CIPTextBox : UserControl
	{

		private const int WM_PASTE = 770;
        private CIPSubTextBox txtField1;
        private CIPSubTextBox txtField4;
        private CIPSubTextBox txtField3;
        private CIPSubTextBox txtField2;
        private Label lblDot1;
        private Label lblDot3;
        private Label lblDot2;
        private TextBox tbIP;
        public event EventHandler IPTextChanged;

        public override string Text
        {
            get
            {
                string textValue1 = txtField1.Text.Trim();
                string textValue2 = txtField2.Text.Trim();
                string textValue3 = txtField3.Text.Trim();
                string textValue4 = txtField4.Text.Trim();

                if (textValue1.Length > 0)
                {
                    int t1 = int.Parse(txtField1.Text);
                    textValue1 = t1.ToString();
                }

                if (textValue2.Length > 0)
                {
                    int t2 = int.Parse(txtField2.Text);
                    textValue2 = t2.ToString();
                }

                if (textValue3.Length > 0)
                {
                    int t3 = int.Parse(txtField3.Text);
                    textValue3 = t3.ToString();
                }

                if (textValue4.Length > 0)
                {
                    int t4 = int.Parse(txtField4.Text);
                    textValue4 = t4.ToString();
                }
                return textValue1 + "." + textValue2 + "." + textValue3 + "." + textValue4;
            }
            set
            {
              
                if (value.Length == 0 || !ValidSetText(value))
                {
                    //If an empty or invalid string has been passed in, clear all four fields.
                    txtField1.Text = "";
                    txtField2.Text = "";
                    txtField3.Text = "";
                    txtField4.Text = "";
                }
                else
                {
                    
                    StringBuilder textValues = new StringBuilder();

                    txtField1.Text = value.Substring(0,value.IndexOf('.'));
                    textValues.Append(value.Substring(value.IndexOf('.')+1));

                    txtField2.Text = textValues.ToString().Substring(0, textValues.ToString().IndexOf('.'));
                    textValues.Remove(0, textValues.Length);
                    textValues.Append(value.Substring(txtField1.Text.Length + txtField2.Text.Length+2));
                    
                    txtField3.Text = textValues.ToString(0, textValues.ToString().IndexOf('.'));

                   
                    txtField4.Text = value.Substring(value.LastIndexOf( '.')+1);
                }
                
            }
        }
		public CIPTextBox()
		{
			InitializeComponent();
		}

        private void InitializeComponent()
        {
            this.tbIP = new System.Windows.Forms.TextBox();
            this.lblDot1 = new System.Windows.Forms.Label();
            this.lblDot3 = new System.Windows.Forms.Label();
            this.lblDot2 = new System.Windows.Forms.Label();
            this.txtField2 = new CallAccountingSystem.CIPSubTextBox();
            this.txtField3 = new CallAccountingSystem.CIPSubTextBox();
            this.txtField4 = new CallAccountingSystem.CIPSubTextBox();
            this.txtField1 = new CallAccountingSystem.CIPSubTextBox();
            this.SuspendLayout();
            // 
            // tbIP
            // 
            this.tbIP.Font = new System.Drawing.Font("MS PGothic", 9F);
            this.tbIP.Location = new System.Drawing.Point(0, 1);
            this.tbIP.MaxLength = 0;
            this.tbIP.Name = "tbIP";
            this.tbIP.ShortcutsEnabled = false;
            this.tbIP.Size = new System.Drawing.Size(148, 19);
            this.tbIP.TabIndex = 0;
            this.tbIP.TabStop = false;
            this.tbIP.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbIP.Click += new System.EventHandler(this.tbIP_Click);
            // 
            // lblDot1
            // 
            this.lblDot1.AutoSize = true;
            this.lblDot1.BackColor = System.Drawing.SystemColors.Window;
            this.lblDot1.Location = new System.Drawing.Point(33, 4);
            this.lblDot1.Name = "lblDot1";
            this.lblDot1.Size = new System.Drawing.Size(7, 12);
            this.lblDot1.TabIndex = 5;
            this.lblDot1.Text = ".";
            // 
            // lblDot3
            // 
            this.lblDot3.AutoSize = true;
            this.lblDot3.BackColor = System.Drawing.SystemColors.Window;
            this.lblDot3.Location = new System.Drawing.Point(108, 4);
            this.lblDot3.Name = "lblDot3";
            this.lblDot3.Size = new System.Drawing.Size(7, 12);
            this.lblDot3.TabIndex = 7;
            this.lblDot3.Text = ".";
            // 
            // lblDot2
            // 
            this.lblDot2.AutoSize = true;
            this.lblDot2.BackColor = System.Drawing.SystemColors.Window;
            this.lblDot2.Location = new System.Drawing.Point(70, 4);
            this.lblDot2.Name = "lblDot2";
            this.lblDot2.Size = new System.Drawing.Size(7, 12);
            this.lblDot2.TabIndex = 8;
            this.lblDot2.Text = ".";
            // 
            // txtField2
            // 
            this.txtField2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtField2.Location = new System.Drawing.Point(40, 4);
            this.txtField2.MaxLength = 3;
            this.txtField2.Name = "txtField2";
            this.txtField2.Size = new System.Drawing.Size(31, 12);
            this.txtField2.TabIndex = 1;
            this.txtField2.TabStop = false;
            this.txtField2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtField2.Leave += new System.EventHandler(this.Leave);
            this.txtField2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUp);
            this.txtField2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress);
            this.txtField2.TextChanged += new System.EventHandler(this.txtField_TextChanged);
            this.txtField2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown);
            // 
            // txtField3
            // 
            this.txtField3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtField3.Location = new System.Drawing.Point(77, 4);
            this.txtField3.MaxLength = 3;
            this.txtField3.Name = "txtField3";
            this.txtField3.Size = new System.Drawing.Size(31, 12);
            this.txtField3.TabIndex = 2;
            this.txtField3.TabStop = false;
            this.txtField3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtField3.Leave += new System.EventHandler(this.Leave);
            this.txtField3.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUp);
            this.txtField3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress);
            this.txtField3.TextChanged += new System.EventHandler(this.txtField_TextChanged);
            this.txtField3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown);
            // 
            // txtField4
            // 
            this.txtField4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtField4.Location = new System.Drawing.Point(114, 4);
            this.txtField4.MaxLength = 3;
            this.txtField4.Name = "txtField4";
            this.txtField4.Size = new System.Drawing.Size(31, 12);
            this.txtField4.TabIndex = 3;
            this.txtField4.TabStop = false;
            this.txtField4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtField4.Leave += new System.EventHandler(this.Leave);
            this.txtField4.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUp);
            this.txtField4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress);
            this.txtField4.TextChanged += new System.EventHandler(this.txtField_TextChanged);
            this.txtField4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown);
            // 
            // txtField1
            // 
            this.txtField1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtField1.Location = new System.Drawing.Point(3, 4);
            this.txtField1.MaxLength = 3;
            this.txtField1.Name = "txtField1";
            this.txtField1.Size = new System.Drawing.Size(31, 12);
            this.txtField1.TabIndex = 0;
            this.txtField1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtField1.Leave += new System.EventHandler(this.Leave);
            this.txtField1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.KeyUp);
            this.txtField1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress);
            this.txtField1.TextChanged += new System.EventHandler(this.txtField_TextChanged);
            this.txtField1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown);
            // 
            // CIPTextBox
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblDot2);
            this.Controls.Add(this.lblDot3);
            this.Controls.Add(this.lblDot1);
            this.Controls.Add(this.txtField2);
            this.Controls.Add(this.txtField3);
            this.Controls.Add(this.txtField4);
            this.Controls.Add(this.txtField1);
            this.Controls.Add(this.tbIP);
            this.Font = new System.Drawing.Font("MS PGothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Name = "CIPTextBox";
            this.Size = new System.Drawing.Size(152, 27);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void txtField_TextChanged(System.Object sender, System.EventArgs e)
        {
            // 入力フィールド内容変更時
            if (this.IPTextChanged != null)
            {
                this.IPTextChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// 入力値チェック
        /// </summary>
        /// <param name="current"></param>
        /// <returns></returns>
        private bool IsIPValid(TextBox current)
        {
            // 値チェック
            if (current.TextLength == 0 || !IsDigitInput(current.Text))
                return false;

            int i = int.Parse(current.Text.Trim());

            if ((current == this.txtField1 && (i > 0 && i <= 223)) ||
                 (current != this.txtField1 && (i >= 0 && i <= 255)))
                return true;

            return false;
        }

        /// <summary>
        /// 数値入力チェック（半角/全角数字以外の入力チェック）
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private bool IsDigitInput(string text)
        {
            // 値内容チェック
            string val = text.Trim();

            // IP許可文字一覧
            string validChar = "0123456789";
            foreach (char c in val)
            {
                if (!validChar.Contains(c.ToString()))
                    return false;
            }
            return true;
        }

        private TextBox FocusNext(TextBox current)
        {
            // 次フォーカスセットしてTextBoxを返却
            if (current == this.txtField1)
            {
                this.txtField2.Focus();
                this.txtField2.SelectionStart = 0;
                return this.txtField2;
            }
            else if (current == this.txtField2)
            {
                this.txtField3.Focus();
                this.txtField3.SelectionStart = 0;
                return this.txtField3;
            }
            else if (current == this.txtField3)
            {
                this.txtField4.Focus();
                this.txtField4.SelectionStart = 0;
                return this.txtField4;
            }
            else if (current == this.txtField4)
            {
                // 続けてフォーカスさせない
                return null;
            }
            return null;
        }

        private TextBox FocusPrev(TextBox current)
        {
            // 前フォーカスセットしてTextBoxを返却
            if (current == this.txtField2)
            {
                this.txtField1.Focus();
                this.txtField1.SelectionStart = this.txtField1.TextLength;
                return this.txtField1;
            }
            else if (current == this.txtField3)
            {
                this.txtField2.Focus();
                this.txtField2.SelectionStart = this.txtField2.TextLength;
                return this.txtField2;
            }
            else if (current == this.txtField4)
            {
                this.txtField3.Focus();
                this.txtField3.SelectionStart = this.txtField3.TextLength;
                return this.txtField3;
            }
            else if (current == this.txtField1)
            {
                // 続けてフォーカスさせない
                return null;
            }
            return null;
        }

        /// <summary>
        /// KeyPress Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyPress(System.Object sender, System.Windows.Forms.KeyPressEventArgs e)
        {

            // KeyCodeの設定
            // ASCIIコードで0 - 9の文字コードは48 - 57
            // 全角数字入力チェック、"."入力チェック
            string validChar = "0123456789";

            if (validChar.Contains(e.KeyChar.ToString()) || char.IsControl(e.KeyChar) || e.KeyChar == '.')
            {
                if (e.KeyChar == '.')
                {
                    // デフォルトのキーイベントは発生させない。
                    e.Handled = true;

                    // 数値入力チェック
                    if (IsIPValid(((TextBox)sender)))
                    {
                        // 入力数値チェック（0 - 255）
                        TextBox current = FocusNext(((TextBox)sender));
                        if (current != null)
                            current.SelectAll();
                    }
                }
                else if (e.KeyChar == 8)
                {
                    // カーソル位置がテキストボックスの先頭にあるかどうか
                    if (((TextBox)sender).SelectionStart == 0 && ((TextBox)sender).SelectionLength == 0)
                    {
                        FocusPrev(((TextBox)sender));
                        return;
                    }
                }
            }
            else
            {
                // デフォルトのキーイベントは発生させない。
                e.Handled = true;
            }
        }

        private void KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {

            // "←"：KeyValue=37 ;"↓"：KeyValue=40

            if ((e.KeyValue == 37 || e.KeyValue == 40))
            {
                // カーソル位置が先頭にあるかどうか
                if (((TextBox)sender).SelectionStart == 0)
                {
                    FocusPrev(((TextBox)sender));
                }
            }
            else if ((e.KeyValue == 38 || e.KeyValue == 39))
            {
                // カーソル位置がテキストボックスのテキスト長と同じかどうか
                if (((TextBox)sender).SelectionStart == ((TextBox)sender).TextLength)
                {
                    FocusNext(((TextBox)sender));
                }
            }
        }

        private void Leave(System.Object sender, System.EventArgs e)
        {

            if (!IsIPValid(((TextBox)sender)) && ((TextBox)sender).TextLength != 0)
            {
                string strOverValue = ((TextBox)sender).Text.Normalize(System.Text.NormalizationForm.FormKC);

                if (((TextBox)sender) == this.txtField1)
                {
                    if (int.Parse(strOverValue) == 0)
                        ((TextBox)sender).Text = "1";
                    else
                        ((TextBox)sender).Text = "223";
                }
                else
                {
                    ((TextBox)sender).Text = "255";
                }
                ((TextBox)sender).Focus();
                ((TextBox)sender).DeselectAll();
            }
        }

        private void KeyUp(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // 数値入力された場合

            // カーソル位置が先頭から3文字目(3文字入力)にあるかどうか
            if (((TextBox)sender).SelectionStart == 3)
            {

                if ((e.KeyValue > 47 & e.KeyValue < 58) || (e.KeyValue > 95 & e.KeyValue < 106))
                {

                    if (!IsIPValid(((TextBox)sender)))
                    {
                        string val = ((TextBox)sender).Text;

                        if (((TextBox)sender) == this.txtField1)
                        {
                            if (val == "000")
                            {
                                val = "0";
                                ((TextBox)sender).Text = "1";
                            }
                            else
                                ((TextBox)sender).Text = "223";
                        }
                        else
                        {
                            ((TextBox)sender).Text = "255";
                        }

                        ((TextBox)sender).Focus();
                        ((TextBox)sender).DeselectAll();

                    }
                    else
                    {
                        // 入力数値チェック（0 - 255）
                        TextBox current = FocusNext(((TextBox)sender));
                        if (current != null)
                            current.SelectAll();
                    }
                }
            }
        }

        public override bool Focused
        {
            get
            {
                if (txtField1.Focused || txtField2.Focused || txtField3.Focused || txtField4.Focused)
                    return true;
                else
                    return false;
            }
        }

        private bool ValidSetText(string Text)
        {
            //Check if the given string can be passed to set X.text.
            bool isValid = true;

            if (Text != null)
            {
                // Separate by .
                var arrIP = Text.Split('.');

                if (arrIP.Length == 4)
                {
                    // Check value ex) "00.0.0.0", " "
                    int iIPValue = 0;
                    for (int i = 0; i < arrIP.Length; i++)
                    {
                        if (arrIP[i] != null && !(arrIP[i].Trim() == ""))
                        {
                            // 全角数字入力チェック
                            if (!IsDigitInput(arrIP[i]))
                            {
                                isValid = false;
                                break;
                            }

                            iIPValue = int.Parse(arrIP[i].Trim());

                            // IPアドレスチェック
                            if ((i == 0 && (iIPValue < 1 || iIPValue > 223)) ||
                                 (i != 0 && (iIPValue < 0 || iIPValue > 255)))
                            {
                                isValid = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    isValid = false;
                }
            }
            return isValid;
        }


        // ADD START FOR IP-PB CLIENT
        public bool CheckValidIPTextBoxValue()
        {
            // IP入力チェック
            // 入力チェックは1列目から順に行う。

            // 1列目の入力値が正しくない場合、入力値に応じて 1 / 223 を設定。
            // 2～4列目の入力値が正しくない場合、255を設定。

            // IPTextBoxから取得した入力値が正しくない場合、「 メッセージ出力 」は無し。


            // IP入力チェック
            // 1列目の値チェック
            if (!IsIPValid(txtField1) && txtField1.Text != "")
            {
                if (int.Parse(txtField1.Text.Trim().Normalize(System.Text.NormalizationForm.FormKC)) == 0)
                    txtField1.Text = "1";
                else
                    txtField1.Text = "223";

                return false;
            }

            // 2列目の値チェック
            if (!IsIPValid(txtField2) && txtField2.Text != "")
            {
                txtField2.Text = "255";
                return false;
            }

            // 3列目の値チェック
            if (!IsIPValid(txtField3) && txtField3.Text != "")
            {
                txtField3.Text = "255";
                return false;
            }

            // 4列目の値チェック
            if (!IsIPValid(txtField4) && txtField4.Text != "")
            {
                txtField4.Text = "255";
                return false;
            }


            //※またはフォーカスが合っていない列目は、空欄の場合は必ずチェックFalse

            // IP入力チェック
            // 1列目の値チェック
            if (!IsIPValid(txtField1) && txtField1.Text != "")
                return false;

            // 2列目の値チェック
            if (!IsIPValid(txtField2) && txtField2.Text != "")
                return false;

            // 3列目の値チェック
            if (!IsIPValid(txtField3) && txtField3.Text != "")
                return false;

            // 4列目の値チェック
            if (!IsIPValid(txtField4) && txtField4.Text != "")
                return false;



            // IP入力チェック(OKボタン押下時のみ)
            // 1列目の値チェック
            if (!IsIPValid(txtField1) && txtField1.Text == "")
                return false;

            // 2列目の値チェック
            if (!IsIPValid(txtField2) && txtField2.Text == "")
                return false;

            // 3列目の値チェック
            if (!IsIPValid(txtField3) && txtField3.Text == "")
                return false;

            // 4列目の値チェック
            if (!IsIPValid(txtField4) && txtField4.Text == "")
                return false;


            return true;
        }
        // ADD END FOR IP-PB CLIENT

        private void tbIP_Click(System.Object sender, System.EventArgs e)
        {
            txtField1.Focus();
            txtField1.SelectAll();

        }
	}
}
