namespace GarvaNex
{
    partial class MainApp
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainApp));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbCameraSetting = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAddROI = new System.Windows.Forms.ToolStripButton();
            this.tsbRemoveROI = new System.Windows.Forms.ToolStripButton();
            this.tsbClearROI = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiSave = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDlg = new System.Windows.Forms.OpenFileDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pbView = new System.Windows.Forms.PictureBox();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.saveBmpDialog = new System.Windows.Forms.SaveFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lbPos = new System.Windows.Forms.ListBox();
            this.toolStrip1.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbView)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbCameraSetting,
            this.toolStripSeparator2,
            this.tsbAddROI,
            this.tsbRemoveROI,
            this.tsbClearROI,
            this.toolStripSeparator1,
            this.tsbRun,
            this.toolStripSeparator3});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1008, 84);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tsbCameraSetting
            // 
            this.tsbCameraSetting.AutoSize = false;
            this.tsbCameraSetting.Image = ((System.Drawing.Image)(resources.GetObject("tsbCameraSetting.Image")));
            this.tsbCameraSetting.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbCameraSetting.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCameraSetting.Name = "tsbCameraSetting";
            this.tsbCameraSetting.Size = new System.Drawing.Size(60, 70);
            this.tsbCameraSetting.Text = "相机配置";
            this.tsbCameraSetting.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.tsbCameraSetting.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbCameraSetting.Click += new System.EventHandler(this.tsbCameraSetting_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 84);
            // 
            // tsbAddROI
            // 
            this.tsbAddROI.AutoSize = false;
            this.tsbAddROI.Image = ((System.Drawing.Image)(resources.GetObject("tsbAddROI.Image")));
            this.tsbAddROI.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbAddROI.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAddROI.Name = "tsbAddROI";
            this.tsbAddROI.Size = new System.Drawing.Size(60, 70);
            this.tsbAddROI.Text = "+识别区";
            this.tsbAddROI.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.tsbAddROI.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbAddROI.Click += new System.EventHandler(this.tsbAddROI_Click);
            // 
            // tsbRemoveROI
            // 
            this.tsbRemoveROI.AutoSize = false;
            this.tsbRemoveROI.Image = ((System.Drawing.Image)(resources.GetObject("tsbRemoveROI.Image")));
            this.tsbRemoveROI.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbRemoveROI.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRemoveROI.Name = "tsbRemoveROI";
            this.tsbRemoveROI.Size = new System.Drawing.Size(60, 70);
            this.tsbRemoveROI.Text = "-识别区";
            this.tsbRemoveROI.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.tsbRemoveROI.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbRemoveROI.Click += new System.EventHandler(this.tsbRemoveROI_Click);
            // 
            // tsbClearROI
            // 
            this.tsbClearROI.AutoSize = false;
            this.tsbClearROI.Image = ((System.Drawing.Image)(resources.GetObject("tsbClearROI.Image")));
            this.tsbClearROI.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbClearROI.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearROI.Name = "tsbClearROI";
            this.tsbClearROI.Size = new System.Drawing.Size(60, 70);
            this.tsbClearROI.Text = "清空区域";
            this.tsbClearROI.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.tsbClearROI.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbClearROI.Click += new System.EventHandler(this.tsbClearROI_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 84);
            // 
            // tsbRun
            // 
            this.tsbRun.AutoSize = false;
            this.tsbRun.Image = global::GarvaNex.Properties.Resources.run;
            this.tsbRun.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsbRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRun.Name = "tsbRun";
            this.tsbRun.Size = new System.Drawing.Size(60, 70);
            this.tsbRun.Text = "开始运行";
            this.tsbRun.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.tsbRun.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbRun.Click += new System.EventHandler(this.tsbRun_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 84);
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSave});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(69, 26);
            // 
            // tsmiSave
            // 
            this.tsmiSave.Name = "tsmiSave";
            this.tsmiSave.Size = new System.Drawing.Size(68, 22);
            // 
            // openFileDlg
            // 
            this.openFileDlg.Filter = "BMP|*.bmp|PNG|*.png|JPG|*.jpg";
            // 
            // pbView
            // 
            this.pbView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pbView.Location = new System.Drawing.Point(0, 84);
            this.pbView.Name = "pbView";
            this.pbView.Size = new System.Drawing.Size(765, 577);
            this.pbView.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbView.TabIndex = 0;
            this.pbView.TabStop = false;
            this.pbView.Paint += new System.Windows.Forms.PaintEventHandler(this.pbView_Paint);
            this.pbView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbView_MouseDown);
            this.pbView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbView_MouseMove);
            this.pbView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbView_MouseUp);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "文本文件|*.txt";
            // 
            // saveBmpDialog
            // 
            this.saveBmpDialog.Filter = "BMP|*.bmp";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(384, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(544, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "【值越大(单位：像素)，表示该点离开相机越近，四个点的值越接近0越好】";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.label3.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new System.Drawing.Point(398, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(544, 20);
            this.label3.TabIndex = 4;
            this.label3.Text = "【添加4个识别区，每个识别区包含一个二维码，4个二维码形成正方形】";
            // 
            // lbPos
            // 
            this.lbPos.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lbPos.FormattingEnabled = true;
            this.lbPos.ItemHeight = 12;
            this.lbPos.Location = new System.Drawing.Point(766, 84);
            this.lbPos.Name = "lbPos";
            this.lbPos.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbPos.Size = new System.Drawing.Size(240, 568);
            this.lbPos.TabIndex = 5;
            // 
            // MainApp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(1008, 661);
            this.Controls.Add(this.lbPos);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pbView);
            this.Controls.Add(this.toolStrip1);
            this.ForeColor = System.Drawing.Color.White;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(1024, 700);
            this.Name = "MainApp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "相机垂直度调节";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainApp_FormClosing);
            this.Load += new System.EventHandler(this.MainApp_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbView)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbRemoveROI;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.OpenFileDialog openFileDlg;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripButton tsbRun;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.SaveFileDialog saveBmpDialog;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem tsmiSave;
        private System.Windows.Forms.PictureBox pbView;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolStripButton tsbCameraSetting;
        private System.Windows.Forms.ToolStripButton tsbAddROI;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton tsbClearROI;
        private System.Windows.Forms.ListBox lbPos;
    }
}
