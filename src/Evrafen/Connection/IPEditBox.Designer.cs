namespace Evrafen.Connection
{
    partial class IPEditBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbAddress1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbAddress2 = new System.Windows.Forms.TextBox();
            this.tbAddress3 = new System.Windows.Forms.TextBox();
            this.tbAddress4 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // tbAddress1
            // 
            this.tbAddress1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.tbAddress1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbAddress1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbAddress1.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.tbAddress1.Location = new System.Drawing.Point(2, 0);
            this.tbAddress1.MaxLength = 3;
            this.tbAddress1.Name = "tbAddress1";
            this.tbAddress1.Size = new System.Drawing.Size(35, 15);
            this.tbAddress1.TabIndex = 0;
            this.tbAddress1.Tag = "1";
            this.tbAddress1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbAddress1.TextChanged += new System.EventHandler(this.Address_TextChanged);
            this.tbAddress1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Address_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(39, 1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(12, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = ".";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tbAddress2
            // 
            this.tbAddress2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.tbAddress2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbAddress2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbAddress2.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.tbAddress2.Location = new System.Drawing.Point(55, 0);
            this.tbAddress2.MaxLength = 3;
            this.tbAddress2.Name = "tbAddress2";
            this.tbAddress2.Size = new System.Drawing.Size(35, 15);
            this.tbAddress2.TabIndex = 1;
            this.tbAddress2.Tag = "2";
            this.tbAddress2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbAddress2.TextChanged += new System.EventHandler(this.Address_TextChanged);
            this.tbAddress2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Address_KeyDown);
            // 
            // tbAddress3
            // 
            this.tbAddress3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.tbAddress3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbAddress3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbAddress3.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.tbAddress3.Location = new System.Drawing.Point(108, 0);
            this.tbAddress3.MaxLength = 3;
            this.tbAddress3.Name = "tbAddress3";
            this.tbAddress3.Size = new System.Drawing.Size(35, 15);
            this.tbAddress3.TabIndex = 2;
            this.tbAddress3.Tag = "3";
            this.tbAddress3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbAddress3.TextChanged += new System.EventHandler(this.Address_TextChanged);
            this.tbAddress3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Address_KeyDown);
            // 
            // tbAddress4
            // 
            this.tbAddress4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.tbAddress4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbAddress4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbAddress4.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.tbAddress4.Location = new System.Drawing.Point(161, 0);
            this.tbAddress4.MaxLength = 3;
            this.tbAddress4.Name = "tbAddress4";
            this.tbAddress4.Size = new System.Drawing.Size(35, 15);
            this.tbAddress4.TabIndex = 3;
            this.tbAddress4.Tag = "4";
            this.tbAddress4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbAddress4.WordWrap = false;
            this.tbAddress4.TextChanged += new System.EventHandler(this.Address_TextChanged);
            this.tbAddress4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Address_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(92, 1);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(12, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = ".";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(145, 1);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(12, 16);
            this.label3.TabIndex = 9;
            this.label3.Text = ".";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // IPEditBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tbAddress4);
            this.Controls.Add(this.tbAddress3);
            this.Controls.Add(this.tbAddress2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbAddress1);
            this.Name = "IPEditBox";
            this.Size = new System.Drawing.Size(197, 22);
            this.Resize += new System.EventHandler(this.IPEditBox_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox tbAddress1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbAddress2;
        private System.Windows.Forms.TextBox tbAddress3;
        private System.Windows.Forms.TextBox tbAddress4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
