/*
 * Lets the user edit a scanner's camera list and parameters, preview the listed cameras, build
 * laser-line calibration files and run a test scan. The camera list lives in lstCameras as
 * "[brand]id" strings and is stored through StaticDefine as back-to-back <Cam>…</Cam> entries. An
 * entry's position in the list is the camera index passed to every CameraMgr call, and camera k
 * gets tab page k+1 and m_lstViews[k]. Calibration has two steps: "analyse" runs each started
 * camera's current preview frame through the native library into m_lstAltitude, the user edits
 * point flags with the mouse, and "calibrate" turns each edited line into X/Z maps written to one
 * file per camera. The test scan uses two pool threads: one paces software triggers while the
 * other fetches a 16-bit height image, which is shown as 8-bit gray and in the 3D view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Runtime.InteropServices;

using Definer;
using View3DCaller;
using Timer = System.Windows.Forms.Timer;



namespace IndependentLaser3DCamCaller
{
    /// <summary>
    /// Tab layout used throughout: tab 0 is the fixed result page, and tabs 1..n are created by the
    /// start handler in camera order. So SelectedIndex - 1 is the camera index, and teardown
    /// removes tab 1 repeatedly until only the result page is left.
    /// </summary>
    class frmConfig : Form
    {

        #region 组件

        private System.ComponentModel.IContainer components;
        private Label label1;
        private ComboBox cmbBrand;
        private ComboBox cmbCamera;
        private Label label2;
        private Button btnSetting;
        private Button btnOK;
        private Button btnAdd;
        private ListBox lstCameras;
        private Button btnDelete;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Timer timerState;
        private Button btnStopAll;
        private Button btnStartAll;
        private Button btnCalibration;
        private TextBox edtIsCalibrated;
        private Label label3;
        private Button btnCancel;
        private TabControl tcPages;
        private TabPage tpResult;
        private GroupBox groupBox3;
        private RadioButton rbInit;
        private RadioButton rbScale;
        private Panel pnlResult;
        private PictureBox pbResult;
        private GroupBox groupBox4;
        private GroupBox groupBox5;
        private Button btnTest;
        private TextBox edtTriggerInteval;
        private Label label5;
        private Label label7;
        private Label label9;
        private TextBox edtCaliTriangleHeight;
        private TextBox edtCaliTriangleWidth;
        private Label label8;
        private TextBox edtLineNum;
        private Label label10;
        private ToolTip toolTip1;
        private TextBox edtMMPerPix;
        private Label label11;
        private TextBox edtColNum;
        private Label label12;
        private CheckBox chk3D;
        private PictureBox pbResult3D;
        private Timer timerRender;
        private Timer timerTriggerView;
        private CheckBox chkFrame;
        private GroupBox groupBox6;
        private TextBox edtThreadNum;
        private Button btnAnalyse;
        private Label label4;
        private Timer timerShine;
        private Button btnSave3D;
        private Button btnLoad3D;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        TextBox edtLaserWidth;


        #endregion



        /// <summary>
        /// Loads the saved laser-line points first, then fills the parameter boxes from
        /// pcCam.Params, replacing the designer defaults. The stored camera string is unpacked into
        /// lstCameras in its stored order, so each entry's position matches the index CameraMgr
        /// uses for it.
        /// </summary>
        public frmConfig(CameraCaller pcCam)
        {
            InitializeComponent();


            loadAltitude();


            //模型参数显示
            edtCaliTriangleHeight.Text = pcCam.Params.m_fCaliTriangleHeightMM.ToString( "f3" );
            edtCaliTriangleWidth.Text = pcCam.Params.m_fCaliTriangleWidthMM.ToString( "f3" );
            edtLineNum.Text = pcCam.Params.m_nLineNum.ToString();
            edtColNum.Text = pcCam.Params.m_nColNum.ToString();
            edtLaserWidth.Text = pcCam.Params.m_nLaserWidthPix.ToString();
            edtMMPerPix.Text = pcCam.Params.m_fMMPerPixHer.ToString();
            edtThreadNum.Text = pcCam.Params.m_nThreadNum.ToString();



            m_pcCam = pcCam;

            // These brand names must match the branches in cmbBrand_SelectedIndexChanged, which
            // compares the combo text against the same Brand values.
            this.cmbBrand.Items.Add( BaslerCameraCaller.CameraCaller.Brand );
            this.cmbBrand.Items.Add( DahuaCameraCaller.CameraCaller.Brand );
            this.cmbBrand.Items.Add( HikVisionCameraCaller.CameraCaller.Brand );
            this.cmbBrand.Items.Add( PointGrayCaller.CameraCaller.Brand );
            this.cmbBrand.Items.Add( SpinnakerCaller.CameraCaller.Brand );
            this.cmbBrand.Items.Add( LocalFileCameraCaller.CameraCaller.Brand );

            CameraMgr.getCam( m_pcCam.ID ).refresh();
            string strCameras = StaticDefine.getCameras( m_pcCam.ID );
            // Takes one <Cam>…</Cam> body per pass. The loop ends when getAndRemoveBody returns an
            // empty string, which happens when no complete pair is left and also when an entry is
            // itself empty. Example: "<Cam>[A]1</Cam><Cam>[B]2</Cam>" yields "[A]1" and then
            // "[B]2".
            while( true )
            {
                string strBody = getAndRemoveBody( ref strCameras, "<Cam>", "</Cam>" );
                if( strBody.Length <= 0 )
                {
                    break;
                }
                this.lstCameras.Items.Add( strBody );
            }


            //结果视图
            this.pbResult.SizeMode = PictureBoxSizeMode.StretchImage;
            // Both result pictures fill pnlResult minus a 3-pixel margin and are anchored on all
            // sides, so they follow the panel when it resizes. Only one of them is visible at a
            // time, as chosen by useView3D.
            this.pbResult.Location  = new Point( 0, 0 );
            this.pbResult.Width     = pnlResult.Width - 3;
            this.pbResult.Height    = pnlResult.Height - 3;
            this.pbResult.Anchor    = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;


            //结果3D视图
            this.pbResult3D.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbResult3D.Location = new Point( 0, 0 );
            this.pbResult3D.Width = pnlResult.Width - 3;
            this.pbResult3D.Height = pnlResult.Height - 3;
            this.pbResult3D.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // The 3D view is sized and hidden before createEnvironment binds it to pbResult3D's
            // window handle. Reading Handle forces that handle to be created.
            View3DCaller.Environment.getInstance(0).ViewResize(this.pbResult3D.Width, this.pbResult3D.Height);
            useView3D(false);
            View3DCaller.Environment.getInstance(0).createEnvironment( this.pbResult3D.Handle, this.pbResult3D.Width, this.pbResult3D.Height );
            // The wheel is hooked in code because the designer wires only mouse down, move, up and
            // resize for pbResult3D.
            pbResult3D.MouseWheel+=new MouseEventHandler(pbResult3D_MouseWheel);

        }



        #region 视图

        /// <summary>
        /// Passes the Windows Forms wheel delta (120 per notch) to the 3D view as a short.
        /// </summary>
        void pbResult3D_MouseWheel(object sender, MouseEventArgs e)
        {
            View3DCaller.Environment.getInstance(0).MouseWheel( (short)e.Delta );
        }

        /// <summary>
        /// Shows one result picture or the other, and runs the 50 ms render timer only while the 3D
        /// picture is visible. renderOnceMore is requested in both branches so the view redraws
        /// once after the switch.
        /// </summary>
        void useView3D(bool bUse)
        {
            if( bUse )
            {
                pbResult3D.Visible = true;
                pbResult.Visible = false;
                timerRender.Enabled = true;
                
            }
            else
            {
                pbResult3D.Visible = false;
                pbResult.Visible = true;
                timerRender.Enabled = false;
                
            }
            View3DCaller.Environment.getInstance( 0 ).renderOnceMore(); //既触发刷新界面
        }

        #endregion


        #region config 测试

        /// <summary>
        /// Returns the text between the first strHeadTag and the first strTailTag, and removes that
        /// whole tagged span, tags included, from str. If either tag is missing, or the tail comes
        /// before the head, str is left as it was and an empty string is returned. Example:
        /// "&lt;Cam&gt;x&lt;/Cam&gt;rest" returns "x" and leaves "rest".
        /// </summary>
        string getAndRemoveBody( ref string str, string strHeadTag, string strTailTag )
        {
            string strBody = "";
            int iHead = str.IndexOf( strHeadTag );
            int iTail = str.IndexOf( strTailTag );
            if( iHead < iTail && iHead >= 0 && iTail < str.Length )
            {
                // The body length is iTail - iHead - head length. For "<Cam>x</Cam>" that is 6 - 0
                // - 5 = 1, giving "x".
                strBody = str.Substring( iHead + strHeadTag.Length, iTail - iHead - strHeadTag.Length );
                // The removed span runs from the start of the head through the end of the tail.
                // For the same example that is 6 - 0 + 6 = 12 characters, the whole string.
                str = str.Remove( iHead, iTail - iHead + strTailTag.Length );
            }
            return strBody;
        }

        /// <summary>
        /// Saves the list and refreshes the manager first. Only then is the selected entry's
        /// "[brand]id" string handed to showConfigWindow. With nothing selected, only the save
        /// happens.
        /// </summary>
        private void btnSetting_Click(object sender, EventArgs e)
        {
            string strCameras = "";
            foreach( string strItem in this.lstCameras.Items )
            {
                strCameras += "<Cam>" + strItem + "</Cam>";
            }
            StaticDefine.setCameras( m_pcCam.ID, strCameras );
            CameraMgr.getCam( m_pcCam.ID ).refresh();

            if( this.lstCameras.SelectedIndex >= 0 )
            {
                // This reminder appears before the window opens. Calibration and the test scan
                // fire software triggers from this dialog, so for those uses the camera must stay
                // in trigger mode with a software source.
                showMsg( "退出配置窗口前，请选择相机触发模式为\"触发开\"。如果设置后用于标定或软触发测试，触发源选择\"Software\"；如果设置后为实际使用，则根据实际情况选择触发源" );

                string strCamera = (string)this.lstCameras.Items[this.lstCameras.SelectedIndex];
                CameraMgr.getCam( m_pcCam.ID ).showConfigWindow( strCamera );
            }
        }
        /// <summary>
        /// Fills the camera box with the IDs that the chosen brand's caller reports, and shows that
        /// caller's LastError when it is not empty. The branches differ only in the caller class. A
        /// brand text that matches none of them leaves the camera box empty.
        /// </summary>
        private void cmbBrand_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.cmbCamera.Items.Clear();
            if( this.cmbBrand.Text.CompareTo( BaslerCameraCaller.CameraCaller.Brand ) == 0 )
            {
                string[] strArr = BaslerCameraCaller.CameraCaller.getCameraIDs();
                for( int i = 0; i < strArr.Length; i++ )
                {
                    this.cmbCamera.Items.Add( strArr[i] );
                }
                if( BaslerCameraCaller.CameraCaller.LastError.Length > 0 )
                {
                    showMsg( BaslerCameraCaller.CameraCaller.LastError );
                }
            }
            else if( this.cmbBrand.Text.CompareTo( DahuaCameraCaller.CameraCaller.Brand ) == 0 )
            {
                string[] strArr = DahuaCameraCaller.CameraCaller.getCameraIDs();
                for( int i = 0; i < strArr.Length; i++ )
                {
                    this.cmbCamera.Items.Add( strArr[i] );
                }
                if( DahuaCameraCaller.CameraCaller.LastError.Length > 0 )
                {
                    showMsg( DahuaCameraCaller.CameraCaller.LastError );
                }
            }
            else if( this.cmbBrand.Text.CompareTo( LocalFileCameraCaller.CameraCaller.Brand ) == 0 )
            {
                string[] strArr = LocalFileCameraCaller.CameraCaller.getCameraIDs();
                for( int i = 0; i < strArr.Length; i++ )
                {
                    this.cmbCamera.Items.Add( strArr[i] );
                }
                if( LocalFileCameraCaller.CameraCaller.LastError != null && LocalFileCameraCaller.CameraCaller.LastError.Length > 0 )
                {
                    showMsg( LocalFileCameraCaller.CameraCaller.LastError );
                }
            }

            else if( this.cmbBrand.Text.CompareTo( HikVisionCameraCaller.CameraCaller.Brand ) == 0 )
            {
                string[] strArr = HikVisionCameraCaller.CameraCaller.getCameraIDs();
                for( int i = 0; i < strArr.Length; i++ )
                {
                    this.cmbCamera.Items.Add( strArr[i] );
                }
                if( HikVisionCameraCaller.CameraCaller.LastError != null && HikVisionCameraCaller.CameraCaller.LastError.Length > 0 )
                {
                    showMsg( HikVisionCameraCaller.CameraCaller.LastError );
                }
            }
            else if( this.cmbBrand.Text.CompareTo( PointGrayCaller.CameraCaller.Brand ) == 0 )
            {
                string[] strArr = PointGrayCaller.CameraCaller.getCameraIDs();
                for( int i = 0; i < strArr.Length; i++ )
                {
                    this.cmbCamera.Items.Add( strArr[i] );
                }
                if( PointGrayCaller.CameraCaller.LastError != null && PointGrayCaller.CameraCaller.LastError.Length > 0 )
                {
                    showMsg( PointGrayCaller.CameraCaller.LastError );
                }
            }
            else if( this.cmbBrand.Text.CompareTo( SpinnakerCaller.CameraCaller.Brand ) == 0 )
            {
                string[] strArr = SpinnakerCaller.CameraCaller.getCameraIDs();
                for( int i = 0; i < strArr.Length; i++ )
                {
                    this.cmbCamera.Items.Add( strArr[i] );
                }
                if( SpinnakerCaller.CameraCaller.LastError != null && SpinnakerCaller.CameraCaller.LastError.Length > 0 )
                {
                    showMsg( SpinnakerCaller.CameraCaller.LastError );
                }
            }
        }
        /// <summary>
        /// Adds "[brand]camera" only when a camera is selected and that exact string is not already
        /// listed. It then always saves and refreshes, so a confirmed click that adds nothing still
        /// rewrites the stored list. Cancel does not undo the save.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if( MessageBox.Show( "确定要加入吗?", "警告", MessageBoxButtons.OKCancel ) == DialogResult.Cancel )
            {
                return;
            }
            // The same format builds the entry that IsCalibrated and btnCalibration_Click later
            // turn into a file name, so changing the format changes which calibration files are
            // looked up.
            if( this.cmbCamera.SelectedIndex >= 0 && !this.lstCameras.Items.Contains( string.Format( "[{0}]{1}", this.cmbBrand.Text, this.cmbCamera.Text ) ) )
            {
                this.lstCameras.Items.Add( string.Format( "[{0}]{1}", this.cmbBrand.Text, this.cmbCamera.Text ) );
            }

            string strCameras = "";
            foreach( string strItem in this.lstCameras.Items )
            {
                strCameras += "<Cam>" + strItem + "</Cam>";
            }
            StaticDefine.setCameras( m_pcCam.ID, strCameras );
            CameraMgr.getCam( m_pcCam.ID ).refresh();
        }
        /// <summary>
        /// Removes the selected entry, if any, and rewrites the stored list. Entries after it move
        /// up one index, and that index is what CameraMgr calls use.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if( MessageBox.Show( "加入后无法通过'取消'按钮恢复原设置, 确定要删除吗?", "警告", MessageBoxButtons.OKCancel ) != DialogResult.OK )
            {
                return;
            }
            if( this.lstCameras.SelectedIndex >= 0 )
            {
                this.lstCameras.Items.RemoveAt( this.lstCameras.SelectedIndex );
            }

            string strCameras = "";
            foreach( string strItem in this.lstCameras.Items )
            {
                strCameras += "<Cam>" + strItem + "</Cam>";
            }
            StaticDefine.setCameras( m_pcCam.ID, strCameras );
            CameraMgr.getCam( m_pcCam.ID ).refresh();
        }
        /// <summary>
        /// Copies the thread count and model parameters from the text boxes into m_pcCam.Params,
        /// then closes with OK. A parse error shows a message, but the dialog still closes, keeping
        /// the fields parsed before the error.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            setThreadNum();
            setParams();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Only closes the dialog. Camera-list changes already saved by add, delete or settings
        /// remain, and so do Params values copied by an earlier test run.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        /// <summary>
        /// Stretch mode: the result pictures and every camera preview are sized to their parent
        /// minus 3 pixels and anchored on all sides, and the 3D view is told its new size.
        /// </summary>
        private void rbScale_CheckedChanged(object sender, EventArgs e)
        {
            //左侧结果
            this.pbResult.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbResult.Width = pnlResult.Width - 3;
            this.pbResult.Height = pnlResult.Height - 3;
            this.pbResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            



            //右侧结果
            this.pbResult3D.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pbResult3D.Width = pnlResult.Width - 3;
            this.pbResult3D.Height = pnlResult.Height - 3;
            this.pbResult3D.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            View3DCaller.Environment.getInstance( 0 ).ViewResize( this.pbResult3D.Width, this.pbResult3D.Height );


            //相机采集原图视图
            foreach( PictureBox pb in m_lstViews )
            {
                pb.SizeMode = PictureBoxSizeMode.StretchImage;
                pb.Width = pb.Parent.Width - 3;
                pb.Height = pb.Parent.Height - 3;
                pb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }
        }
        /// <summary>
        /// Original-size mode: the pictures keep their size and a top-left anchor. Runner then
        /// resizes each preview to its frame, and the panel's AutoScroll supplies scroll bars.
        /// pbResult3D is not touched.
        /// </summary>
        private void rbInit_CheckedChanged(object sender, EventArgs e)
        {
            //左侧结果
            this.pbResult.SizeMode = PictureBoxSizeMode.Normal;
            this.pbResult.Anchor = AnchorStyles.Top | AnchorStyles.Left;


            //相机采集原图视图
            foreach( PictureBox pb in m_lstViews )
            {
                pb.SizeMode = PictureBoxSizeMode.Normal;
                pb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            }
        }
        /// <summary>
        /// Brings up every listed camera in two passes, init then start, with rollback. A failed
        /// init uninitialises only the cameras before it. A failed start stops the cameras before
        /// it and uninitialises all of them. Example with three cameras where start fails on index
        /// 2: stop 0 and 1, then uninit 0, 1 and 2.
        /// </summary>
        private void btnStartAll_Click(object sender, EventArgs e)
        {

            //init
            for( int i = 0; i < this.lstCameras.Items.Count; i++ )
            {
                if( !CameraMgr.getCam( m_pcCam.ID ).initCamera( i ) )
                {
                    for( int j = 0; j < i; j++ )
                    {
                        CameraMgr.getCam( m_pcCam.ID ).uninitCamera( j );
                    }
                    MessageBox.Show( string.Format( "初始化第{0}个相机失败.", i ) );
                    return;   //启动失败
                }
            }

            //start
            for( int i = 0; i < this.lstCameras.Items.Count; i++ )
            {
                if( !CameraMgr.getCam( m_pcCam.ID ).startCamera( i ) )
                {
                    for( int j = 0; j < i; j++ )
                    {
                        CameraMgr.getCam( m_pcCam.ID ).stopCamera( j );
                    }
                    for( int j = 0; j < this.lstCameras.Items.Count; j++ )
                    {
                        CameraMgr.getCam( m_pcCam.ID ).uninitCamera( j );
                    }
                    MessageBox.Show( string.Format( "启动第{0}个相机失败.", i ) );
                    return;   //启动失败
                }
            }
            // Adds one tab, scrolling panel and picture per camera, in list order, so tab k+1 and
            // m_lstViews[k] belong to camera k. The Paint and MouseDown hooks draw and edit that
            // camera's laser-line points.
            for( int i = 0; i < this.lstCameras.Items.Count; i++ )
            {
                TabPage pg = new TabPage( string.Format( "Camera{0}", i ) );
                pg.BackColor = Color.White;
                this.tcPages.Controls.Add( pg );

                Panel pn = new Panel();
                pn.AutoScroll = true;
                pn.BackColor = Color.Transparent;
                pn.Location = new Point( 0, 0 );
                pn.Width = pg.Width;
                pn.Height = pg.Height;
                pn.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                pg.Controls.Add( pn );

                PictureBox pb = new PictureBox();
                pb.Paint += new PaintEventHandler( pbView_Paint );
                pb.MouseDown += new MouseEventHandler( pb_MouseDown );
                pb.BackColor = Color.Transparent;
                pb.Location = new Point( 0, 0 );
                pb.Size = new Size( 10, 10 );
                // New previews follow the current view-mode radio button.
                if( this.rbScale.Checked )
                {
                    //拉伸模式 
                    pb.SizeMode = PictureBoxSizeMode.StretchImage;
                    pb.Width = pn.Width - 3;
                    pb.Height = pn.Height - 3;
                    pb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                }
                else
                {
                    //原图模式
                    pb.SizeMode = PictureBoxSizeMode.Normal;
                    pb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                }
                pn.Controls.Add( pb );
                this.m_lstViews.Add( pb );
            }
            // While previewing, the list cannot change and the test scan is disabled. This is the
            // only place where the calibrate button is enabled.
            this.btnAdd.Enabled = false;
            this.btnDelete.Enabled = false;
            this.btnSetting.Enabled = false;
            this.btnStartAll.Enabled = false;
            this.btnStopAll.Enabled = true;
            this.btnCalibration.Enabled = true;
            this.btnTest.Enabled = false;
            // m_lstViews is complete before Runner starts, because Runner reads the view count
            // once at its start. The stop flag is also cleared before Start.
            this.m_pcRunner = new Thread( new ThreadStart( Runner ) );
            this.m_bStopRunner = false;
            this.m_pcRunner.Start();
            // The 200 ms trigger timer fires every camera in addition to the trigger Runner sends
            // before each fetch.
            this.timerTriggerView.Enabled = true;
        }
        /// <summary>
        /// Tears down in reverse order of start. It sets the stop flag and waits for the thread to
        /// end, pumping messages for its Invoke, then stops and uninitialises every camera and drops the
        /// camera tabs. The tab loop removes index 1 once per view, which leaves only the result
        /// page at index 0.
        /// </summary>
        private void btnStopAll_Click(object sender, EventArgs e)
        {
            if( this.m_pcRunner != null )
            {
                this.m_bStopRunner = true;
                Thread pcRunner = this.m_pcRunner;
                while( !pcRunner.Join( 10 ) )
                {
                    Application.DoEvents();
                }
                this.m_pcRunner = null;
            }
            for( int i = 0; i < this.lstCameras.Items.Count; i++ )
            {
                CameraMgr.getCam( m_pcCam.ID ).stopCamera( i );
            }
            for( int i = 0; i < this.lstCameras.Items.Count; i++ )
            {
                CameraMgr.getCam( m_pcCam.ID ).uninitCamera( i );
            }
            for( int i = 0; i < this.m_lstViews.Count; i++ )
            {
                this.tcPages.TabPages.RemoveAt( 1 );
            }
            this.m_lstViews.Clear();
            this.btnAdd.Enabled = true;
            this.btnDelete.Enabled = true;
            this.btnSetting.Enabled = true;
            this.btnStartAll.Enabled = true;
            this.btnStopAll.Enabled = false;
            this.btnCalibration.Enabled = false;
            this.btnTest.Enabled = true;
            this.timerTriggerView.Enabled = false;
        }

        /// <summary>
        /// Runs the software-trigger test scan. Parameters are committed first, the scan is refused
        /// until every listed camera has a calibration file, and the height scale for the 3D view
        /// is derived from the mm-per-pixel box.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            setThreadNum();
            setParams();

            if( !this.IsCalibrated )
            {
                MessageBox.Show( "尚未标定." );
                return;
            }

            //更新比例因子
            float fMMPerPixHer = 0.1f;
            try
            {
                fMMPerPixHer = Convert.ToSingle( edtMMPerPix.Text );
                // The height scale is 0.01 divided by mm per pixel: 0.1 gives 0.1, and 0.05 gives
                // 0.2. If the text does not parse, the previous ratio is kept.
                m_fAltitudeRatio = 0.01f / fMMPerPixHer;
            }
            catch( Exception )
            {
            }


            // The worker re-enables the button once the scan has ended, with or without an image.
            btnTest.Enabled = false;

            //获取
            ThreadPool.QueueUserWorkItem( new WaitCallback( testProcessor ), null );
        }


        /// <summary>
        /// Makes an 8-bit grayscale copy of a 16-bit gray bitmap for display; any other pixel
        /// format returns null. The native routine receives both scan pointers and strides and
        /// fills the 8-bit buffer. The copy then gets an identity gray palette (entry i is RGB
        /// i,i,i), because a new indexed bitmap starts with a colour palette rather than a gray
        /// ramp. The caller owns the returned bitmap.
        /// </summary>
        Bitmap Gray16ToGray8(Bitmap pcBmp)
        {
            if( pcBmp.PixelFormat != PixelFormat.Format16bppGrayScale )
            {
                return null;
            }
            Bitmap pcBmp8 = new Bitmap( pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed );

            // Both bitmaps stay locked only across the native call. Strides are passed separately
            // because GDI+ pads rows to 4 bytes; for example, a 641-pixel-wide 8-bit image has a
            // 644-byte stride.
            BitmapData data16 = pcBmp.LockBits( new Rectangle( 0, 0, pcBmp.Width, pcBmp.Height ), ImageLockMode.ReadWrite, pcBmp.PixelFormat );
            BitmapData data8 = pcBmp8.LockBits( new Rectangle( 0, 0, pcBmp8.Width, pcBmp8.Height ), ImageLockMode.ReadWrite, pcBmp8.PixelFormat );
            Gray16ToGray8Dll( data16.Scan0, data8.Scan0, data16.Stride, data8.Stride, data8.Width, data8.Height );

            pcBmp.UnlockBits( data16 );
            pcBmp8.UnlockBits( data8 );

            ColorPalette palette = pcBmp8.Palette;
            for( int i = 0; i < palette.Entries.Length; i++ )
            {
                palette.Entries[i] = Color.FromArgb( i, i, i );
            }
            pcBmp8.Palette = palette;



            return pcBmp8;
        }

        /// <summary>
        /// Pool-thread body of the test scan. It starts the main camera, reads the frame count and
        /// trigger interval on the UI thread, launches triggerProcessor, and then waits for one
        /// 16-bit result from fetchImage. On success it stops the camera and shows the result in
        /// both views. Otherwise it stops the camera, clears the 2D picture and shows
        /// CameraCaller.LastError.
        /// </summary>
        void testProcessor(object param)
        {
            if( !m_pcCam.start( null, 1000 ) )
            {
                MessageBox.Show( "启动相机失败." );
                this.Invoke( new MethodInvoker( delegate { btnTest.Enabled = true; } ) );
                return;
            }


            //取图超时
            uint intervalMS = 2000;


            // The text boxes are read only on the UI thread. The frame count starts at the line
            // count (the result image height, per its tooltip) and is raised to at least 10, and
            // the interval is raised to at least 1 ms. If the interval text does not parse, the
            // delegate returns early, leaving m_nFrameNum at the raw line count and
            // m_nTriggerIntervalMS at its previous value.
            this.Invoke( new MethodInvoker(
                delegate
                {
                    //帧数默认为行数
                    this.m_nFrameNum = m_pcCam.Params.m_nLineNum;
                    intervalMS = 1000;

                    //触发间隔
                    int nTriggerIntervalMS = 1;
                    try
                    {
                        nTriggerIntervalMS = Convert.ToInt32( this.edtTriggerInteval.Text );
                    }
                    catch( Exception ex )
                    {
                        MessageBox.Show( ex.Message );
                        return;
                    }
                    if( nTriggerIntervalMS < 1 )
                    {
                        nTriggerIntervalMS = 1;
                    }
                    if( this.m_nFrameNum < 10 )
                    {
                        this.m_nFrameNum = 10;
                    }
                    //更新显示
                    this.edtTriggerInteval.Text = nTriggerIntervalMS.ToString();
                    this.m_nTriggerIntervalMS = nTriggerIntervalMS;
                }
                ) );


            uint uiFrameNo = 0;
            // Triggers run on a second pool thread, so they are issued while this thread waits in
            // fetchImage.
            ThreadPool.QueueUserWorkItem( new WaitCallback( triggerProcessor ), null );

            // fetchImage fills m_pcResultRaw16, the field that the save button writes and the
            // close handler disposes.
            if( m_pcCam.fetchImage( ref this.m_pcResultRaw16, ref uiFrameNo, intervalMS ) )
            {
                this.Invoke( new MethodInvoker(
                    delegate
                    {
                        btnTest.Enabled = true;
                    }
                ) );
                // The camera is stopped as soon as the image is in hand, before conversion and
                // display.
                m_pcCam.stop();


                // The conversion runs on this thread. The UI delegate only swaps the picture and
                // disposes the one it replaces.
                Bitmap bmp8 = Gray16ToGray8( m_pcResultRaw16 );
                this.Invoke( new MethodInvoker(
                    delegate
                    {
                        if( this.pbResult.Image != null )
                        {
                            this.pbResult.Image.Dispose();
                        }
                        this.pbResult.Image = bmp8;
                    }
                ) );

                // The raw 16-bit image, not the 8-bit copy, goes to the 3D view, scaled by
                // m_fAltitudeRatio.
                View3DCaller.Environment.getInstance( 0 ).showAltitudeGray16( m_pcResultRaw16, m_fAltitudeRatio, 10 );
                return;
            }


            m_pcCam.stop();

            this.Invoke( new MethodInvoker(
                delegate
                {
                    btnTest.Enabled = true;
                    if( this.pbResult.Image != null )
                    {
                        this.pbResult.Image.Dispose();
                        this.pbResult.Image = null;
                    }
                }
            ) );


            showMsg( CameraCaller.LastError );
        }

        /// <summary>
        /// Issues m_nFrameNum rounds of software triggers, each round firing every listed camera in
        /// order. Timing is measured from the start rather than from the previous round: after
        /// round i it waits until i × interval ms have passed, so one late round does not delay the
        /// rounds after it. Example: a 10 ms interval with 500 rounds finishes at about 5 s.
        /// </summary>
        void triggerProcessor(object param)
        {
            DateTime dtPrev = DateTime.Now;
            for( int i = 1; i <= this.m_nFrameNum; i++ )
            {
                for( int j = 0; j < this.lstCameras.Items.Count; j++ )
                {
                    if( !CameraMgr.getCam( m_pcCam.ID ).triggerCamera( j ) )
                    {
                        this.Invoke( new MethodInvoker(
                            delegate
                            {
                                MessageBox.Show( "自动触发失败." );
                            }
                        ) );
                        // Zeroing the count ends the outer loop after this round's wait, because i
                        // <= m_nFrameNum then fails for every i ≥ 1. The break only leaves the
                        // camera loop.
                        this.m_nFrameNum = 0;   //停止触发
                        break;
                    }
                }

                // Thread.Sleep(1) can last longer than 1 ms, so each round lands at or somewhat
                // after its target time.
                while( ( DateTime.Now - dtPrev ).TotalMilliseconds < i * this.m_nTriggerIntervalMS )
                {
                    Thread.Sleep( 1 );
                }
            }
        }
        #endregion



        #region properties

        /// <summary>
        /// True only when the list is not empty and a calibration file exists for every entry. The
        /// file name is the entry with each of the nine characters Windows forbids in file names
        /// replaced by '-', appended directly to getCalibrationFilePath's result; for example,
        /// "[X]dev:1" becomes "[X]dev-1". btnCalibration_Click writes files with the same rule, so
        /// the two replacement lists must stay identical.
        /// </summary>
        bool IsCalibrated
        {
            get
            {
                if( this.lstCameras.Items.Count == 0 )
                {
                    return false;
                }
                string strPath = StaticDefine.getCalibrationFilePath( this.m_pcCam.ID );
                for( int i = 0; i < this.lstCameras.Items.Count; i++ )
                {
                    string strCamera = (string)this.lstCameras.Items[i];
                    strCamera = strCamera.Replace( '/', '-' );
                    strCamera = strCamera.Replace( '\\', '-' );
                    strCamera = strCamera.Replace( ':', '-' );
                    strCamera = strCamera.Replace( '*', '-' );
                    strCamera = strCamera.Replace( '?', '-' );
                    strCamera = strCamera.Replace( '"', '-' );
                    strCamera = strCamera.Replace( '>', '-' );
                    strCamera = strCamera.Replace( '<', '-' );
                    strCamera = strCamera.Replace( '|', '-' );
                    string strCaliFile = strPath + strCamera;
                    if( !System.IO.File.Exists( strCaliFile ) )
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion



        #region calibrate


        /// <summary>
        /// Error text from the last native call, read as an ANSI C string from the pointer the
        /// library returns.
        /// </summary>
        static string LastError
        {
            get
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringAnsi( getLastErrorDll() );
            }
        }


        // 16位灰度图转8位灰度图
        [DllImport( "Laser3DArithm.dll", EntryPoint = "Gray16ToGray8", CallingConvention = CallingConvention.Cdecl )]
        protected static extern void Gray16ToGray8Dll( IntPtr puchGray16, IntPtr puchGray8, int nStride16, int nStride8, int nWidth, int nHeight );

        // 计算激光线标定参数
        [DllImport( "Laser3DArithm.dll", EntryPoint = "countCalibrationVerts", CallingConvention = CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.I1 )]
        protected static extern bool countCalibrationVertsDll( 
            IntPtr puchGray, int nWidth, int nHeight,
            int nMaxLaserPixWidth, int nThresh, float fCaliTriangleWidthMM,
            float fCaliTriangleHeightMM, IntPtr pfAltitude, IntPtr pnAltitudeSign, int nMirror );

        // 标定
        [DllImport( "Laser3DArithm.dll", EntryPoint = "calibration", CallingConvention = CallingConvention.Cdecl )]
        [return: MarshalAs( UnmanagedType.I1 )]
        protected static extern bool calibrationDll(
            IntPtr puchGray, IntPtr pfMapX, IntPtr pfMapZ,
            int nWidth, int nHeight, int nMaxLaserPixWidth,
            int nThresh, float fCaliTriangleWidthMM, float fCaliTriangleHeightMM,
            IntPtr pfAltitude, IntPtr pnAltitudeSign, int bMirror );

        /// <summary>
        /// 该函数获取最近一次调用函数中遇到的错误描述
        /// </summary>
        /// <returns>char*. 出错描述; null. 无错误.</returns>
        [DllImport( "Laser3DArithm.dll", EntryPoint = "getLastError", CallingConvention = CallingConvention.Cdecl )]
        protected static extern IntPtr getLastErrorDll();



        #region tools

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="str">消息</param>
        void showMsg( string str )
        {
            MessageBox.Show( str );
        }


        #endregion



        #endregion





        #region 视图



        /// <summary>
        /// One camera's laser line, with one entry per image column. Altitude holds the line's row
        /// position in that column, and AltitudeFlag marks the point: positive for a vertex (top),
        /// negative for a bottom point, zero for a plain point. The managed arrays are the copy the
        /// user edits. The two unmanaged buffers (4 bytes per column) are what the native calls
        /// read and write. Bmp is the frame the line was found in, or null when loaded from file.
        /// </summary>
        class AltitudeInfo
        {
            public Bitmap Bmp = null;
            /// <summary>
            /// Allocated with AllocHGlobal by loadAltitude or btnAnalyse_Click and released in
            /// clearAltitudes, or by btnAnalyse_Click at once when its analysis fails.
            /// </summary>
            public IntPtr AltitudeMem = IntPtr.Zero;            //float[w]
            public IntPtr AltitudeFlagMem = IntPtr.Zero;        //int[w]
            public float[] Altitude = new float[0];             //float[w]
            public int[] AltitudeFlag = new int[0];             //int[w]

            public AltitudeInfo()
            {
            }
        }

        /// <summary>
        /// Writes every entry to altiutde.txt in the startup folder, GB2312 encoded. Each entry is
        /// a "StartInstance" line followed by one "altitude,flag" line per column, with entries in
        /// list order. Bmp is not saved. Any write error is swallowed, so a failed save gives no
        /// message.
        /// </summary>
        void saveAltitude()
        {
            string strFileName = Application.StartupPath + "\\altiutde.txt";
            try
            {
                using( System.IO.StreamWriter sw = new System.IO.StreamWriter( strFileName, false, Encoding.GetEncoding( "GB2312" ) ) )
                {
                    foreach( AltitudeInfo info in m_lstAltitude )
                    {
                        sw.WriteLine( "StartInstance" );
                        for( int i = 0; i < info.Altitude.Length; i++ )
                        {
                            // Numbers are written in the current culture's format, and
                            // loadAltitude parses them with the same culture.
                            sw.WriteLine( string.Format( "{0},{1}", info.Altitude[i], info.AltitudeFlag[i] ) );
                        }
                    }
                }
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// Rebuilds m_lstAltitude from the file written by saveAltitude. Each "StartInstance" line
        /// closes the entry being read and opens a new one. Lines before the first marker, and
        /// lines that do not split into exactly two fields, are ignored. A closed entry gets
        /// managed arrays plus unmanaged copies but no Bmp. A missing file leaves the list empty; a
        /// parse error stops reading and keeps only the entries closed before it.
        /// </summary>
        unsafe void loadAltitude()
        {
            m_lstAltitude.Clear();
            string strFileName = Application.StartupPath + "\\altiutde.txt";
            if( System.IO.File.Exists( strFileName ) )
            {
                try
                {
                    using( System.IO.StreamReader sr = new System.IO.StreamReader( strFileName, Encoding.GetEncoding( "GB2312" ) ) )
                    {
                        string str = "";
                        List<float> lstAltitude = new List<float>();
                        List<int> lstAltitudeFlag = new List<int>();
                        AltitudeInfo info = null;
                        while( ( str = sr.ReadLine() ) != null )
                        {
                            if( str.CompareTo( "StartInstance" ) == 0 )
                            {
                                // Closes the previous entry. At the first marker info is still
                                // null, so there is nothing to close.
                                if( info != null )
                                {
                                    info.Altitude = new float[lstAltitude.Count];
                                    for( int i = 0; i < lstAltitude.Count; i++ )
                                    {
                                        info.Altitude[i] = lstAltitude[i];
                                    }
                                    lstAltitude.Clear();

                                    info.AltitudeFlag = new int[lstAltitudeFlag.Count];
                                    for( int i = 0; i < lstAltitudeFlag.Count; i++ )
                                    {
                                        info.AltitudeFlag[i] = lstAltitudeFlag[i];
                                    }
                                    lstAltitudeFlag.Clear();

                                    // The unmanaged copies use 4 bytes per column, the size of
                                    // both a float and an int, matching what btnAnalyse_Click
                                    // allocates.
                                    info.AltitudeMem = Marshal.AllocHGlobal( 4 * info.Altitude.Length );
                                    info.AltitudeFlagMem = Marshal.AllocHGlobal( 4 * info.AltitudeFlag.Length );
                                    float* pAltitude = (float*)info.AltitudeMem.ToPointer();
                                    int* pAltitudeFlag = (int*)info.AltitudeFlagMem.ToPointer();
                                    for( int i = 0; i < info.Altitude.Length; i++ )
                                    {
                                        pAltitude[i] = info.Altitude[i];
                                    }
                                    for( int i = 0; i < info.AltitudeFlag.Length; i++ )
                                    {
                                        pAltitudeFlag[i] = info.AltitudeFlag[i];
                                    }
                                    m_lstAltitude.Add( info );
                                }
                                info = new AltitudeInfo();
                            }
                            else
                            {
                                if( info != null )
                                {
                                    string[] strArr = str.Split( new char[] { ',' } );
                                    if( strArr.Length == 2 )
                                    {
                                        lstAltitude.Add( float.Parse( strArr[0] ) );
                                        lstAltitudeFlag.Add( int.Parse( strArr[1] ) );
                                    }
                                }
                            }
                        }
                        // The last entry has no following marker, so it is closed here at the end
                        // of the file.
                        if( info != null )
                        {
                            info.Altitude = new float[lstAltitude.Count];
                            for( int i = 0; i < lstAltitude.Count; i++ )
                            {
                                info.Altitude[i] = lstAltitude[i];
                            }
                            lstAltitude.Clear();

                            info.AltitudeFlag = new int[lstAltitudeFlag.Count];
                            for( int i = 0; i < lstAltitudeFlag.Count; i++ )
                            {
                                info.AltitudeFlag[i] = lstAltitudeFlag[i];
                            }
                            lstAltitudeFlag.Clear();

                            info.AltitudeMem = Marshal.AllocHGlobal( 4 * info.Altitude.Length );
                            info.AltitudeFlagMem = Marshal.AllocHGlobal( 4 * info.AltitudeFlag.Length );
                            float* pAltitude = (float*)info.AltitudeMem.ToPointer();
                            int* pAltitudeFlag = (int*)info.AltitudeFlagMem.ToPointer();
                            for( int i = 0; i < info.Altitude.Length; i++ )
                            {
                                pAltitude[i] = info.Altitude[i];
                            }
                            for( int i = 0; i < info.AltitudeFlag.Length; i++ )
                            {
                                pAltitudeFlag[i] = info.AltitudeFlag[i];
                            }
                            m_lstAltitude.Add( info );
                        }
                    }
                }
                catch( Exception )
                {
                }
            }
        }

        /// <summary>
        /// Disposes each entry's bitmap and frees both unmanaged buffers, then empties the list.
        /// Zero pointers and null bitmaps are skipped, so entries loaded from file are handled as
        /// well.
        /// </summary>
        void clearAltitudes()
        {
            for( int i = 0; i < m_lstAltitude.Count; i++ )
            {
                if( m_lstAltitude[i].Bmp != null )
                {
                    m_lstAltitude[i].Bmp.Dispose();
                }
                if( m_lstAltitude[i].AltitudeMem != IntPtr.Zero )
                {
                    Marshal.FreeHGlobal( m_lstAltitude[i].AltitudeMem );
                }
                if( m_lstAltitude[i].AltitudeFlagMem != IntPtr.Zero )
                {
                    Marshal.FreeHGlobal( m_lstAltitude[i].AltitudeFlagMem );
                }
            }
            m_lstAltitude.Clear();
        }

        /// <summary>
        /// True when every entry has its altitude buffer and analysed frame (entries loaded from
        /// file have none), and also for an empty list;
        /// btnCalibration_Click checks for an empty list separately before calling it.
        /// </summary>
        bool validateAltitudes()
        {
            for( int i = 0; i < m_lstAltitude.Count; i++ )
            {
                if( m_lstAltitude[i].AltitudeMem == IntPtr.Zero || m_lstAltitude[i].Bmp == null )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns each camera's edited laser line into X and Z maps and writes one calibration file
        /// per camera. m_pcCam is uninitialised before the loop, and init() is called after it.
        /// </summary>
        private unsafe void btnCalibration_Click(object sender, EventArgs e)
        {
            if( m_lstAltitude.Count == 0 )
            {
                showMsg( "尚未生成激光线信息，请先执行'分析'功能" );
                return;
            }
            if( !validateAltitudes() )
            {
                showMsg( "存在生成失败的激光线信息，请重新执行'分析'功能" );
                return;
            }



            //停止
            m_pcCam.uninit();



            for( int i = 0; i < m_lstAltitude.Count; i++ )
            {
                AltitudeInfo info = m_lstAltitude[i];


                //更新点属性
                int* pFlag = (int*)info.AltitudeFlagMem.ToPointer();
                // Mouse edits change only the managed array, so the flags are pushed into the
                // native buffer before counting and calibration.
                for( int j = 0; j < info.AltitudeFlag.Length; j++ )
                {
                    pFlag[j] = info.AltitudeFlag[j];
                }


                int nVertsNum = 0;  //顶点个数
                int nVoidNum = 0;   //底点个数
                for( int j = 0; j < info.AltitudeFlag.Length; j++ )
                {
                    if( info.AltitudeFlag[j] > 0 )
                    {
                        nVertsNum++;
                    }
                    else if( info.AltitudeFlag[j] < 0 )
                    {
                        nVoidNum++;
                    }
                }
                // The counts of tops and bottoms must differ by exactly one: 5 tops and 4 bottoms
                // pass, while 5 and 5, or 6 and 4, are rejected. Plain points are not counted.
                if( Math.Abs( nVertsNum - nVoidNum ) != 1 )
                {
                    showMsg( string.Format( "相机{0}标定出错，顶点({1}个)和底点({2}个)数量差不为1. 请重新点击'分析'后再试.", i, nVertsNum, nVoidNum ) );
                    m_pcCam.init();
                    return;
                }


                int w = info.Bmp.Width;
                int h = info.Bmp.Height;
                // Each map holds one 4-byte value per pixel; for a 640 × 480 frame that is
                // 1,228,800 bytes each. map is a single byte buffer of the same size, reused for
                // both copies.
                IntPtr pMapX = Marshal.AllocHGlobal( 4 * w * h );
                IntPtr pMapZ = Marshal.AllocHGlobal( 4 * w * h );
                byte[] map = new byte[4 * w * h];

                BitmapData data = info.Bmp.LockBits( new Rectangle( 0, 0, w, h ), ImageLockMode.ReadWrite, info.Bmp.PixelFormat );
                // Passes the locked 8-bit frame, the laser width, 20 as the threshold argument,
                // the tooth width and height, the line buffers, and 0 for mirror. These are the
                // same values the analyse step gives countCalibrationVertsDll.
                if( calibrationDll( data.Scan0, pMapX, pMapZ, data.Width, data.Height, m_pcCam.Params.m_nLaserWidthPix, 20,
                    m_pcCam.Params.m_fCaliTriangleWidthMM, m_pcCam.Params.m_fCaliTriangleHeightMM,
                    info.AltitudeMem, info.AltitudeFlagMem, 0 ) ) //标定
                {
                    string strCamera = (string)lstCameras.Items[i];
                    strCamera = strCamera.Replace( '/', '-' );
                    strCamera = strCamera.Replace( '\\', '-' );
                    strCamera = strCamera.Replace( ':', '-' );
                    strCamera = strCamera.Replace( '*', '-' );
                    strCamera = strCamera.Replace( '?', '-' );
                    strCamera = strCamera.Replace( '"', '-' );
                    strCamera = strCamera.Replace( '>', '-' );
                    strCamera = strCamera.Replace( '<', '-' );
                    strCamera = strCamera.Replace( '|', '-' );
                    string strCaliFile = StaticDefine.getCalibrationFilePath( m_pcCam.ID ) + strCamera;

                    try
                    {
                        // File layout: width and height as 32-bit little-endian ints, then the X
                        // map, then the Z map, each w × h × 4 bytes copied straight from native
                        // memory. FileMode.Create replaces any existing file for this camera. For
                        // 640 × 480 the file is 8 + 2 × 1,228,800 bytes.
                        using( System.IO.FileStream fs = new System.IO.FileStream( strCaliFile, System.IO.FileMode.Create ) )
                        {
                            using( System.IO.BinaryWriter bw = new System.IO.BinaryWriter( fs ) )
                            {
                                bw.Write( w );
                                bw.Write( h );
                                Marshal.Copy( pMapX, map, 0, 4 * w * h );
                                bw.Write( map, 0, map.Length );
                                Marshal.Copy( pMapZ, map, 0, 4 * w * h );
                                bw.Write( map, 0, map.Length );
                            }
                        }
                        showMsg( "标定完成." );
                    }
                    catch( Exception ex )
                    {
                        showMsg( ex.Message );
                    }
                }
                else
                {
                    showMsg( LastError );
                }
                // The bitmap is unlocked and both maps freed whether calibration succeeded or
                // failed, and GC.Collect then runs once per camera.
                info.Bmp.UnlockBits( data );
                Marshal.FreeHGlobal( pMapX );
                Marshal.FreeHGlobal( pMapZ );
                GC.Collect();
            }

            //启动
            m_pcCam.init();
        }

        /// <summary>
        /// Finds the laser line in the current preview of each started camera. For camera i it
        /// sends one trigger, then waits up to 10 × 100 ms for the view to hold an image and clones
        /// whatever the view shows at that moment. Only 8-bit indexed frames are accepted. Any
        /// failure clears all results gathered so far, so m_lstAltitude ends up either complete in
        /// camera order or empty. With no cameras started the loop does nothing and the list stays
        /// empty.
        /// </summary>
        private void btnAnalyse_Click(object sender, EventArgs e)
        {
            clearAltitudes();
            Bitmap bmp = null;
            for( int i = 0; i < this.lstCameras.Items.Count; i++ )
            {
                if( i < m_lstViews.Count )
                {
                    CameraMgr.getCam( m_pcCam.ID ).triggerCamera( i );
                    bmp = null;
                    for( int k = 0; k < 10; k++ )
                    {
                        if( m_lstViews[i].Image != null )
                        {
                            // Cloned so the analysed frame, kept as AltitudeInfo.Bmp, stays the
                            // same when Runner sets the next preview image.
                            bmp = (Bitmap)m_lstViews[i].Image.Clone();
                            break;
                        }
                        Thread.Sleep( 100 );
                    }

                    if( bmp != null )
                    {
                        if( bmp != null && bmp.PixelFormat == PixelFormat.Format8bppIndexed )
                        {
                            AltitudeInfo info = new AltitudeInfo();
                            info.Bmp = bmp;
                            // One float and one int per column, for the native result.
                            info.AltitudeMem = Marshal.AllocHGlobal( 4 * bmp.Width );
                            info.AltitudeFlagMem = Marshal.AllocHGlobal( 4 * bmp.Width );

                            int w = bmp.Width;
                            int h = bmp.Height;
                            BitmapData data = bmp.LockBits( new Rectangle( 0, 0, bmp.Width, bmp.Height ), ImageLockMode.ReadWrite, bmp.PixelFormat );
                            if( countCalibrationVertsDll( data.Scan0, data.Width, data.Height, m_pcCam.Params.m_nLaserWidthPix, 20,
                                m_pcCam.Params.m_fCaliTriangleWidthMM, m_pcCam.Params.m_fCaliTriangleHeightMM,
                                info.AltitudeMem, info.AltitudeFlagMem, 0 ) )
                            {
                                info.Altitude = new float[bmp.Width];
                                info.AltitudeFlag = new int[bmp.Width];
                                // The results are copied into managed arrays. Any flagged point
                                // whose row lies outside 0 to height - 1 is turned into a plain
                                // point; for example, row 480 in a 480-row frame.
                                Marshal.Copy( info.AltitudeMem, info.Altitude, 0, bmp.Width );
                                Marshal.Copy( info.AltitudeFlagMem, info.AltitudeFlag, 0, bmp.Width );
                                for(int j=0; j<info.AltitudeFlag.Length; j++)
                                {
                                    if(info.AltitudeFlag[j]!=0)
                                    {
                                        if( info.Altitude[j] < 0 || info.Altitude[j]>=bmp.Height )
                                        {
                                            info.AltitudeFlag[j] = 0;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                showMsg( LastError );
                                clearAltitudes();
                                bmp.UnlockBits( data );
                                Marshal.FreeHGlobal( info.AltitudeMem );
                                Marshal.FreeHGlobal( info.AltitudeFlagMem );
                                bmp.Dispose();
                                return;
                            }
                            bmp.UnlockBits( data );
                            GC.Collect();

                            // Added only after success, which keeps the list index equal to the
                            // camera index.
                            m_lstAltitude.Add( info );
                            showMsg( "分析完成." );
                        }
                        else
                        {
                            clearAltitudes();
                            bmp.Dispose();
                            showMsg( "图片不是8位灰度." );
                            return;
                        }
                    }
                    else
                    {
                        clearAltitudes();
                        showMsg( "获取图片失败，可能未触发相机." );
                        return;
                    }

                    // Repaints so pbView_Paint draws the new points over the preview.
                    if( i < m_lstViews.Count )
                    {
                        if( m_lstViews[i] != null )
                        {
                            this.m_lstViews[i].Invalidate();
                        }
                    }
                }
            }
        }
        #endregion


        #region attributes

        /// <summary>
        /// The caller being configured. Its ID keys every CameraMgr and StaticDefine call here, and
        /// its Params receive the values from OK and the test scan.
        /// </summary>
        private CameraCaller m_pcCam;


        /// <summary>
        /// Preview thread running Runner. m_bStopRunner is its only stop signal and is checked once
        /// per loop pass.
        /// </summary>
        private Thread m_pcRunner;
        private bool m_bStopRunner;
        /// <summary>
        /// Round count and spacing for the test scan. They are written on the UI thread by
        /// testProcessor's delegate and read by triggerProcessor, which may set m_nFrameNum to zero
        /// to stop early.
        /// </summary>
        private int m_nFrameNum;
        private int m_nTriggerIntervalMS;


        /// <summary>
        /// Last 16-bit height image, from a test fetch or a loaded file. btnSave3D saves it and the
        /// close handler disposes it.
        /// </summary>
        private Bitmap m_pcResultRaw16;

        /// <summary>
        /// Preview pictures of the started cameras; index k is camera k and tab k + 1.
        /// </summary>
        private List<PictureBox> m_lstViews = new List<PictureBox>();



        /// <summary>
        /// Height scale for the 3D view, 0.01 / mm per pixel. The default 0.1 matches the
        /// designer's 0.1 mm default.
        /// </summary>
        float m_fAltitudeRatio = 0.1f;

        /// <summary>
        /// Laser lines per camera, in camera order after an analyse. Loaded from file at startup
        /// and saved on close.
        /// </summary>
        private List<AltitudeInfo> m_lstAltitude = new List<AltitudeInfo>();



        /// <summary>
        /// Copies the parameter boxes into m_pcCam.Params in order, stopping at the first box that
        /// does not parse. Fields before it keep their new values, fields after it stay as they
        /// were, and a message shows the error.
        /// </summary>
        void setParams()
        {
            try
            {
                m_pcCam.Params.m_fCaliTriangleWidthMM = Convert.ToSingle( edtCaliTriangleWidth.Text );
                m_pcCam.Params.m_fCaliTriangleHeightMM = Convert.ToSingle( edtCaliTriangleHeight.Text );
                m_pcCam.Params.m_nLaserWidthPix = Convert.ToInt32( edtLaserWidth.Text );
                m_pcCam.Params.m_nLineNum = Convert.ToInt32( edtLineNum.Text );
                m_pcCam.Params.m_nColNum = Convert.ToInt32( edtColNum.Text );
                // The column count is rounded up to a multiple of 4 and written back to the box:
                // 500 stays 500, while 501 and 503 both become 504.
                m_pcCam.Params.m_nColNum = ( ( m_pcCam.Params.m_nColNum + 3 ) >> 2 ) << 2;   //4字节对齐
                edtColNum.Text = m_pcCam.Params.m_nColNum.ToString();
                m_pcCam.Params.m_fMMPerPixHer = Convert.ToSingle( edtMMPerPix.Text );
            }
            catch( Exception e )
            {
                showMsg( e.Message );
            }
        }

        /// <summary>
        /// Runs every 2 s from the designer's timer, so the status box follows calibration files as
        /// they are written or removed.
        /// </summary>
        private void timerState_Tick(object sender, EventArgs e)
        {
            if( this.IsCalibrated )
            {
                edtIsCalibrated.Text = "已标定";
            }
            else
            {
                edtIsCalibrated.Text = "未标定";
            }
        }
        private void btnDrawCali_Click(object sender, EventArgs e)
        {
        }
        #endregion


        #region 运行



        /// <summary>
        /// Preview loop on its own thread. For each camera it triggers, waits up to 1000 ms for a
        /// frame and hands it to the UI thread, then sleeps 500 ms before the next pass. The camera
        /// count and ID are read once, so the views must not change while the loop runs.
        /// </summary>
        private void Runner()
        {
            int nCameraNum = m_lstViews.Count;  //相机个数
            string strCameraID = m_pcCam.ID;    //相机ID

            uint uiFrameNo = 0;
            while( !m_bStopRunner )
            {
                //逐个拍照显示在视图上
                for( int i = 0; i < nCameraNum; i++ )
                {
                    Bitmap bmp = null;
                    CameraMgr.getCam( strCameraID ).triggerCamera( i );
                    if( CameraMgr.getCam( strCameraID ).fetchImage( i, ref bmp, ref uiFrameNo, 1000 ) )
                    {
                        PictureBox pb = m_lstViews[i];
                        // Invoke blocks this thread until the UI thread has set the picture. In
                        // original-size mode the picture is resized to the frame, so the scrolling
                        // panel can show the whole image.
                        this.Invoke( new MethodInvoker(
                            delegate
                            {
                                pb.Image = bmp;
                                if( pb.SizeMode == PictureBoxSizeMode.Normal )
                                {
                                    if( pb.Width != bmp.Width || pb.Height != bmp.Height )
                                    {
                                        pb.Width = bmp.Width;
                                        pb.Height = bmp.Height;
                                    }
                                }
                            }
                        ) );
                    }
                }

                Thread.Sleep( 500 );
            }
        }
        #endregion


        #region 退出


        /// <summary>
        /// Refuses to close while cameras are running, which it detects by the stop button being
        /// enabled. Otherwise it disposes the raw image, destroys the 3D environment and saves the
        /// laser lines for the next session. The render timer is switched off before that check, so
        /// after a refused close it stays off until the 3D box is toggled.
        /// </summary>
        private void frmConfig_FormClosing(object sender, FormClosingEventArgs e)
        {
            timerRender.Enabled = false;

            if( this.btnStopAll.Enabled )
            {
                showMsg( "请先停止相机后再试." );
                e.Cancel = true;
                return;
            }
            if( m_pcResultRaw16 != null )
            {
                m_pcResultRaw16.Dispose();
                m_pcResultRaw16 = null;
            }



            View3DCaller.Environment.getInstance( 0 ).destroyEnvironment();

            /*保存激光线信息*/
            saveAltitude();
            clearAltitudes();
        }
        #endregion

        #region 标定过程中手动显示

        /// <summary>
        /// Edits the flags of the selected camera's laser line. Column i sits at x = width × i /
        /// columns and y = row × height / image height, the same mapping pbView_Paint uses; for
        /// example, 640 columns in a 320-pixel-wide picture put column 100 at x = 50. A left click
        /// within 5 pixels of the nearest point toggles it: a top becomes a bottom, and a bottom or
        /// plain point becomes a top. A right click within 5 pixels of the nearest flagged point
        /// makes it plain.
        /// </summary>
        private void pb_MouseDown( object sender, MouseEventArgs e )
        {
            // Tab 0 is the result page. The handler acts only on a camera tab whose camera has
            // both a view and an analysed line.
            if( this.tcPages.SelectedIndex > 0 )
            {
                int nIndexCam = this.tcPages.SelectedIndex - 1;
                if( nIndexCam < m_lstAltitude.Count && nIndexCam < m_lstViews.Count )
                {
                    PictureBox pb = null;
                    float[] arrAltitude = new float[0];
                    int nIndex = 0;
                    for( int i = 0; i < m_lstViews.Count; i++ )
                    {
                        if( m_lstViews[i] == sender )
                        {
                            pb = m_lstViews[i];
                            arrAltitude = m_lstAltitude[i].Altitude;
                            nIndex = i;
                            break;
                        }
                    }

                    if( pb != null )
                    {
                        float fRatio = 1;
                        if( pb.Image != null )
                        {
                            // This scales the vertical position only; the horizontal position
                            // comes from spreading the columns across the picture width.
                            fRatio = (float)pb.Height / pb.Image.Height;
                        }
                        if( e.Button == MouseButtons.Left )
                        {
                            int index = 0;
                            float fDist = float.MaxValue;
                            for( int i = 0; i < arrAltitude.Length; i++ )
                            {
                                float dx = (float)i / arrAltitude.Length;
                                float x = pb.Width * dx;
                                float y = arrAltitude[i] * fRatio;
                                float dxx = x - e.X;
                                float dyy = y - e.Y;
                                float dist = (float)Math.Sqrt( dxx * dxx + dyy * dyy );
                                if( dist < fDist )
                                {
                                    fDist = dist;
                                    index = i;
                                }
                            }
                            // The 5-pixel radius is in picture coordinates, so in stretch mode it
                            // covers a different number of image pixels than in original-size
                            // mode.
                            if( fDist < 5 )
                            {
                                if( this.m_lstAltitude[nIndex].AltitudeFlag[index] > 0 )
                                {
                                    this.m_lstAltitude[nIndex].AltitudeFlag[index] = -1;
                                }
                                else
                                {
                                    this.m_lstAltitude[nIndex].AltitudeFlag[index] = 1;
                                }
                            }
                        }
                        else if( e.Button == MouseButtons.Right )
                        {
                            int index = 0;
                            float fDist = float.MaxValue;
                            for( int i = 0; i < arrAltitude.Length; i++ )
                            {
                                float dx = (float)i / arrAltitude.Length;
                                float x = pb.Width * dx;
                                float y = arrAltitude[i] * fRatio;
                                float dxx = x - e.X;
                                float dyy = y - e.Y;
                                float dist = (float)Math.Sqrt( dxx * dxx + dyy * dyy );
                                // Plain points are skipped, so a right click picks the nearest top
                                // or bottom even when a plain point is closer.
                                if( dist < fDist && this.m_lstAltitude[nIndex].AltitudeFlag[i] != 0 )
                                {
                                    fDist = dist;
                                    index = i;
                                }
                            }
                            if( fDist < 5 )
                            {
                                this.m_lstAltitude[nIndex].AltitudeFlag[index] = 0;
                            }
                        }

                        pb.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Draws the analysed line over the camera preview with the same column-to-pixel mapping as
        /// pb_MouseDown. Plain points are drawn as a short red tick, bottoms as a 20-pixel blue
        /// cross, and tops as a red cross of the same size. Points with a negative row are skipped.
        /// </summary>
        private void pbView_Paint( object sender, PaintEventArgs e )
        {
            if( this.tcPages.SelectedIndex > 0 )
            {
                int nIndexCam = this.tcPages.SelectedIndex - 1;
                if( nIndexCam < m_lstAltitude.Count && nIndexCam < m_lstViews.Count )
                {
                    PictureBox pb = null;
                    float[] arrAltitude = new float[0];
                    int[] arrAltitudeFlag = new int[0];
                    for( int i = 0; i < m_lstViews.Count; i++ )
                    {
                        if( m_lstViews[i] == sender )
                        {
                            pb = m_lstViews[i];
                            arrAltitude = m_lstAltitude[i].Altitude;
                            arrAltitudeFlag = m_lstAltitude[i].AltitudeFlag;
                            break;
                        }
                    }

                    if( pb != null )
                    {
                        float fRatio = 1;
                        if( pb.Image != null )
                        {
                            fRatio = (float)pb.Height / pb.Image.Height;
                        }
                        for( int i = 0; i < arrAltitude.Length; i++ )
                        {
                            float dx = (float)i / arrAltitude.Length;
                            float x = pb.Width * dx;
                            float y = arrAltitude[i] * fRatio;
                            if( y >= 0 )
                            {
                                if( arrAltitudeFlag[i] == 0 )
                                {
                                    e.Graphics.DrawLine( Pens.Red, x, y - 1, x, y + 1 );
                                }
                                else if( arrAltitudeFlag[i] < 0 )
                                {
                                    e.Graphics.DrawLine( Pens.Blue, x - 10, y, x + 10, y );
                                    e.Graphics.DrawLine( Pens.Blue, x, y - 10, x, y + 10 );
                                }
                                else
                                {
                                    e.Graphics.DrawLine( Pens.Red, x - 10, y, x + 10, y );
                                    e.Graphics.DrawLine( Pens.Red, x, y - 10, x, y + 10 );
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion



        #region 三维显示



        private void chk3D_CheckedChanged(object sender, EventArgs e)
        {
            useView3D( this.chk3D.Checked );
        }

        /// <summary>
        /// Drives the 3D view every 50 ms while useView3D keeps the timer on.
        /// </summary>
        private void timerRender_Tick(object sender, EventArgs e)
        {
            View3DCaller.Environment.getInstance( 0 ).OnTimer();
        }

        /// <summary>
        /// Keeps the 3D viewport the same size as the picture when the anchors resize it.
        /// </summary>
        private void pbResult3D_Resize(object sender, EventArgs e)
        {
            View3DCaller.Environment.getInstance( 0 ).ViewResize( this.pbResult3D.Width, this.pbResult3D.Height );
        }

        /// <summary>
        /// Mouse down, move and up are forwarded in picture coordinates, with only a flag for
        /// whether the left button is involved.
        /// </summary>
        private void pbResult3D_MouseDown(object sender, MouseEventArgs e)
        {
            View3DCaller.Environment.getInstance( 0 ).MouseDown( e.Button == MouseButtons.Left, e.X, e.Y );
        }

        private void pbResult3D_MouseMove(object sender, MouseEventArgs e)
        {
            View3DCaller.Environment.getInstance( 0 ).MouseMove( e.X, e.Y );
        }

        private void pbResult3D_MouseUp(object sender, MouseEventArgs e)
        {
            View3DCaller.Environment.getInstance( 0 ).MouseUp( e.Button == MouseButtons.Left, e.X, e.Y );
        }
        #endregion

        /// <summary>
        /// Every 200 ms while previewing, triggers each listed camera so that frames keep arriving
        /// for Runner.
        /// </summary>
        private void timerTriggerView_Tick(object sender, EventArgs e)
        {
            for( int i = 0; i < this.lstCameras.Items.Count; i++ )
            {
                CameraMgr.getCam( m_pcCam.ID ).triggerCamera( i );
            }
        }

        private void chkFrame_CheckedChanged(object sender, EventArgs e)
        {
            View3DCaller.Environment.getInstance( 0 ).showFrame( this.chkFrame.Checked );
        }


        /// <summary>
        /// Reads the processing thread count, clamps it to 1–30 and writes the clamped value back;
        /// for example, 0 becomes 1 and 64 becomes 30. If the text does not parse, the error is
        /// shown and the previous value is clamped instead.
        /// </summary>
        private void setThreadNum()
        {
            try
            {
                m_pcCam.Params.m_nThreadNum = Convert.ToInt32( edtThreadNum.Text );
            }
            catch( Exception e )
            {
                showMsg( e.Message );
            }
            if( m_pcCam.Params.m_nThreadNum < 1 )
            {
                m_pcCam.Params.m_nThreadNum = 1;
            }
            if( m_pcCam.Params.m_nThreadNum > 30 )
            {
                m_pcCam.Params.m_nThreadNum = 30;
            }
            edtThreadNum.Text = m_pcCam.Params.m_nThreadNum.ToString();
        }

        private void timerShine_Tick(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Writes the current raw 16-bit image through CameraCaller.SaveRaw16. Both file dialogs
        /// filter on *.raw.
        /// </summary>
        private void btnSave3D_Click(object sender, EventArgs e)
        {
            if( m_pcResultRaw16 == null )
            {
                MessageBox.Show( "三维图不存在." );
                return;
            }

            if( saveFileDialog.ShowDialog() == DialogResult.OK )
            {
                CameraCaller.SaveRaw16( saveFileDialog.FileName, m_pcResultRaw16 );
            }
        }

        /// <summary>
        /// Loads a raw 16-bit image, makes it the current image for saving and closing, and shows
        /// it as 8-bit gray and in the 3D view with the current height scale. If the load returns
        /// null, m_pcResultRaw16 becomes null and CameraCaller.LastError is shown.
        /// </summary>
        private void btnLoad3D_Click(object sender, EventArgs e)
        {
            if( openFileDialog.ShowDialog() == DialogResult.OK )
            {
                if( m_pcResultRaw16 != null )
                {
                    m_pcResultRaw16.Dispose();
                }
                m_pcResultRaw16 = CameraCaller.LoadRaw16( openFileDialog.FileName );
                if( m_pcResultRaw16 == null )
                {
                    MessageBox.Show( CameraCaller.LastError );
                    return;
                }


                Bitmap bmp8 = this.Gray16ToGray8( m_pcResultRaw16 );
                if( this.pbResult.Image != null )
                {
                    this.pbResult.Image.Dispose();
                }
                this.pbResult.Image = bmp8;

                View3DCaller.Environment.getInstance( 0 ).showAltitudeGray16( m_pcResultRaw16, m_fAltitudeRatio, 10 );
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer's components container, which owns the timers and the tooltip.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout: camera management, calibration, view-mode, parameter and test groups on
        /// the left, and the tab control with the result page on the right. It sets default texts
        /// that the constructor overwrites from Params. Only the status timer starts enabled; the
        /// render and trigger timers start off. It wires every event except the 3D wheel and the
        /// per-camera picture events, which are hooked in code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbBrand = new System.Windows.Forms.ComboBox();
            this.cmbCamera = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnSetting = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lstCameras = new System.Windows.Forms.ListBox();
            this.btnDelete = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnStopAll = new System.Windows.Forms.Button();
            this.btnStartAll = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnAnalyse = new System.Windows.Forms.Button();
            this.btnCalibration = new System.Windows.Forms.Button();
            this.edtIsCalibrated = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.timerState = new System.Windows.Forms.Timer( this.components );
            this.btnCancel = new System.Windows.Forms.Button();
            this.tcPages = new System.Windows.Forms.TabControl();
            this.tpResult = new System.Windows.Forms.TabPage();
            this.pnlResult = new System.Windows.Forms.Panel();
            this.pbResult3D = new System.Windows.Forms.PictureBox();
            this.pbResult = new System.Windows.Forms.PictureBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.rbInit = new System.Windows.Forms.RadioButton();
            this.rbScale = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.edtColNum = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.edtMMPerPix = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.edtLineNum = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.edtCaliTriangleHeight = new System.Windows.Forms.TextBox();
            this.edtCaliTriangleWidth = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.edtLaserWidth = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.chkFrame = new System.Windows.Forms.CheckBox();
            this.chk3D = new System.Windows.Forms.CheckBox();
            this.btnTest = new System.Windows.Forms.Button();
            this.edtTriggerInteval = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip( this.components );
            this.timerRender = new System.Windows.Forms.Timer( this.components );
            this.timerTriggerView = new System.Windows.Forms.Timer( this.components );
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.edtThreadNum = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.timerShine = new System.Windows.Forms.Timer( this.components );
            this.btnSave3D = new System.Windows.Forms.Button();
            this.btnLoad3D = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tcPages.SuspendLayout();
            this.tpResult.SuspendLayout();
            this.pnlResult.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)( this.pbResult3D ) ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pbResult ) ).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font( "宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point( 6, 26 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 29, 12 );
            this.label1.TabIndex = 0;
            this.label1.Text = "品牌";
            // 
            // cmbBrand
            // 
            this.cmbBrand.Font = new System.Drawing.Font( "宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.cmbBrand.FormattingEnabled = true;
            this.cmbBrand.Location = new System.Drawing.Point( 41, 20 );
            this.cmbBrand.Name = "cmbBrand";
            this.cmbBrand.Size = new System.Drawing.Size( 194, 24 );
            this.cmbBrand.TabIndex = 1;
            this.cmbBrand.SelectedIndexChanged += new System.EventHandler( this.cmbBrand_SelectedIndexChanged );
            // 
            // cmbCamera
            // 
            this.cmbCamera.Font = new System.Drawing.Font( "宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.cmbCamera.FormattingEnabled = true;
            this.cmbCamera.Location = new System.Drawing.Point( 41, 48 );
            this.cmbCamera.Name = "cmbCamera";
            this.cmbCamera.Size = new System.Drawing.Size( 194, 24 );
            this.cmbCamera.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font( "宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point( 6, 52 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 29, 12 );
            this.label2.TabIndex = 2;
            this.label2.Text = "相机";
            // 
            // btnSetting
            // 
            this.btnSetting.BackColor = System.Drawing.Color.Brown;
            this.btnSetting.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSetting.ForeColor = System.Drawing.Color.White;
            this.btnSetting.Location = new System.Drawing.Point( 160, 118 );
            this.btnSetting.Name = "btnSetting";
            this.btnSetting.Size = new System.Drawing.Size( 74, 29 );
            this.btnSetting.TabIndex = 4;
            this.btnSetting.Text = "配 置";
            this.btnSetting.UseVisualStyleBackColor = false;
            this.btnSetting.Click += new System.EventHandler( this.btnSetting_Click );
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
            this.btnOK.BackColor = System.Drawing.Color.Brown;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Location = new System.Drawing.Point( 8, 475 );
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size( 117, 37 );
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "确 定";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
            // 
            // btnAdd
            // 
            this.btnAdd.BackColor = System.Drawing.Color.Brown;
            this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAdd.ForeColor = System.Drawing.Color.White;
            this.btnAdd.Location = new System.Drawing.Point( 8, 118 );
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size( 74, 29 );
            this.btnAdd.TabIndex = 7;
            this.btnAdd.Text = "加 入";
            this.btnAdd.UseVisualStyleBackColor = false;
            this.btnAdd.Click += new System.EventHandler( this.btnAdd_Click );
            // 
            // lstCameras
            // 
            this.lstCameras.FormattingEnabled = true;
            this.lstCameras.ItemHeight = 12;
            this.lstCameras.Location = new System.Drawing.Point( 9, 76 );
            this.lstCameras.Name = "lstCameras";
            this.lstCameras.Size = new System.Drawing.Size( 226, 40 );
            this.lstCameras.TabIndex = 8;
            // 
            // btnDelete
            // 
            this.btnDelete.BackColor = System.Drawing.Color.Brown;
            this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDelete.ForeColor = System.Drawing.Color.White;
            this.btnDelete.Location = new System.Drawing.Point( 84, 118 );
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size( 74, 29 );
            this.btnDelete.TabIndex = 9;
            this.btnDelete.Text = "删 除";
            this.btnDelete.UseVisualStyleBackColor = false;
            this.btnDelete.Click += new System.EventHandler( this.btnDelete_Click );
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add( this.btnStopAll );
            this.groupBox1.Controls.Add( this.btnStartAll );
            this.groupBox1.Controls.Add( this.label1 );
            this.groupBox1.Controls.Add( this.cmbBrand );
            this.groupBox1.Controls.Add( this.btnDelete );
            this.groupBox1.Controls.Add( this.label2 );
            this.groupBox1.Controls.Add( this.lstCameras );
            this.groupBox1.Controls.Add( this.cmbCamera );
            this.groupBox1.Controls.Add( this.btnAdd );
            this.groupBox1.Controls.Add( this.btnSetting );
            this.groupBox1.ForeColor = System.Drawing.Color.White;
            this.groupBox1.Location = new System.Drawing.Point( 8, 6 );
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size( 241, 186 );
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "相机管理";
            // 
            // btnStopAll
            // 
            this.btnStopAll.BackColor = System.Drawing.Color.Brown;
            this.btnStopAll.Enabled = false;
            this.btnStopAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStopAll.ForeColor = System.Drawing.Color.White;
            this.btnStopAll.Location = new System.Drawing.Point( 122, 149 );
            this.btnStopAll.Name = "btnStopAll";
            this.btnStopAll.Size = new System.Drawing.Size( 112, 29 );
            this.btnStopAll.TabIndex = 12;
            this.btnStopAll.Text = "停止所有";
            this.btnStopAll.UseVisualStyleBackColor = false;
            this.btnStopAll.Click += new System.EventHandler( this.btnStopAll_Click );
            // 
            // btnStartAll
            // 
            this.btnStartAll.BackColor = System.Drawing.Color.Brown;
            this.btnStartAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStartAll.ForeColor = System.Drawing.Color.White;
            this.btnStartAll.Location = new System.Drawing.Point( 8, 149 );
            this.btnStartAll.Name = "btnStartAll";
            this.btnStartAll.Size = new System.Drawing.Size( 112, 29 );
            this.btnStartAll.TabIndex = 11;
            this.btnStartAll.Text = "启动所有";
            this.btnStartAll.UseVisualStyleBackColor = false;
            this.btnStartAll.Click += new System.EventHandler( this.btnStartAll_Click );
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add( this.btnAnalyse );
            this.groupBox2.Controls.Add( this.btnCalibration );
            this.groupBox2.Controls.Add( this.edtIsCalibrated );
            this.groupBox2.Controls.Add( this.label3 );
            this.groupBox2.ForeColor = System.Drawing.Color.White;
            this.groupBox2.Location = new System.Drawing.Point( 8, 200 );
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size( 241, 47 );
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "标定";
            // 
            // btnAnalyse
            // 
            this.btnAnalyse.BackColor = System.Drawing.Color.Brown;
            this.btnAnalyse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAnalyse.ForeColor = System.Drawing.Color.White;
            this.btnAnalyse.Location = new System.Drawing.Point( 133, 15 );
            this.btnAnalyse.Name = "btnAnalyse";
            this.btnAnalyse.Size = new System.Drawing.Size( 49, 23 );
            this.btnAnalyse.TabIndex = 14;
            this.btnAnalyse.Text = "分析";
            this.btnAnalyse.UseVisualStyleBackColor = false;
            this.btnAnalyse.Click += new System.EventHandler( this.btnAnalyse_Click );
            // 
            // btnCalibration
            // 
            this.btnCalibration.BackColor = System.Drawing.Color.Brown;
            this.btnCalibration.Enabled = false;
            this.btnCalibration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCalibration.ForeColor = System.Drawing.Color.White;
            this.btnCalibration.Location = new System.Drawing.Point( 184, 15 );
            this.btnCalibration.Name = "btnCalibration";
            this.btnCalibration.Size = new System.Drawing.Size( 48, 23 );
            this.btnCalibration.TabIndex = 14;
            this.btnCalibration.Text = "标定";
            this.btnCalibration.UseVisualStyleBackColor = false;
            this.btnCalibration.Click += new System.EventHandler( this.btnCalibration_Click );
            // 
            // edtIsCalibrated
            // 
            this.edtIsCalibrated.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtIsCalibrated.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtIsCalibrated.Location = new System.Drawing.Point( 65, 15 );
            this.edtIsCalibrated.Name = "edtIsCalibrated";
            this.edtIsCalibrated.ReadOnly = true;
            this.edtIsCalibrated.Size = new System.Drawing.Size( 66, 23 );
            this.edtIsCalibrated.TabIndex = 13;
            this.edtIsCalibrated.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point( 7, 20 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 53, 12 );
            this.label3.TabIndex = 13;
            this.label3.Text = "标定状态";
            // 
            // timerState
            // 
            this.timerState.Enabled = true;
            this.timerState.Interval = 2000;
            this.timerState.Tick += new System.EventHandler( this.timerState_Tick );
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) ) );
            this.btnCancel.BackColor = System.Drawing.Color.Brown;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point( 132, 475 );
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size( 117, 37 );
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "取 消";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler( this.btnCancel_Click );
            // 
            // tcPages
            // 
            this.tcPages.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.tcPages.Controls.Add( this.tpResult );
            this.tcPages.Location = new System.Drawing.Point( 255, 32 );
            this.tcPages.Name = "tcPages";
            this.tcPages.SelectedIndex = 0;
            this.tcPages.Size = new System.Drawing.Size( 555, 439 );
            this.tcPages.TabIndex = 14;
            // 
            // tpResult
            // 
            this.tpResult.Controls.Add( this.pnlResult );
            this.tpResult.Location = new System.Drawing.Point( 4, 22 );
            this.tpResult.Name = "tpResult";
            this.tpResult.Padding = new System.Windows.Forms.Padding( 3 );
            this.tpResult.Size = new System.Drawing.Size( 547, 413 );
            this.tpResult.TabIndex = 0;
            this.tpResult.Text = "3DAltitude";
            this.tpResult.UseVisualStyleBackColor = true;
            // 
            // pnlResult
            // 
            this.pnlResult.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.pnlResult.AutoScroll = true;
            this.pnlResult.Controls.Add( this.pbResult3D );
            this.pnlResult.Controls.Add( this.pbResult );
            this.pnlResult.Location = new System.Drawing.Point( 0, 0 );
            this.pnlResult.Name = "pnlResult";
            this.pnlResult.Size = new System.Drawing.Size( 547, 413 );
            this.pnlResult.TabIndex = 0;
            // 
            // pbResult3D
            // 
            this.pbResult3D.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.pbResult3D.Location = new System.Drawing.Point( 181, 186 );
            this.pbResult3D.Margin = new System.Windows.Forms.Padding( 0 );
            this.pbResult3D.Name = "pbResult3D";
            this.pbResult3D.Size = new System.Drawing.Size( 185, 41 );
            this.pbResult3D.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbResult3D.TabIndex = 1;
            this.pbResult3D.TabStop = false;
            this.pbResult3D.MouseDown += new System.Windows.Forms.MouseEventHandler( this.pbResult3D_MouseDown );
            this.pbResult3D.MouseMove += new System.Windows.Forms.MouseEventHandler( this.pbResult3D_MouseMove );
            this.pbResult3D.MouseUp += new System.Windows.Forms.MouseEventHandler( this.pbResult3D_MouseUp );
            this.pbResult3D.Resize += new System.EventHandler( this.pbResult3D_Resize );
            // 
            // pbResult
            // 
            this.pbResult.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
                        | System.Windows.Forms.AnchorStyles.Left )
                        | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.pbResult.Location = new System.Drawing.Point( 0, 0 );
            this.pbResult.Margin = new System.Windows.Forms.Padding( 0 );
            this.pbResult.Name = "pbResult";
            this.pbResult.Size = new System.Drawing.Size( 185, 41 );
            this.pbResult.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbResult.TabIndex = 0;
            this.pbResult.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add( this.rbInit );
            this.groupBox3.Controls.Add( this.rbScale );
            this.groupBox3.ForeColor = System.Drawing.Color.White;
            this.groupBox3.Location = new System.Drawing.Point( 98, 255 );
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size( 151, 47 );
            this.groupBox3.TabIndex = 15;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "视图";
            // 
            // rbInit
            // 
            this.rbInit.AutoSize = true;
            this.rbInit.Location = new System.Drawing.Point( 83, 20 );
            this.rbInit.Name = "rbInit";
            this.rbInit.Size = new System.Drawing.Size( 47, 16 );
            this.rbInit.TabIndex = 17;
            this.rbInit.Text = "原始";
            this.rbInit.UseVisualStyleBackColor = true;
            this.rbInit.CheckedChanged += new System.EventHandler( this.rbInit_CheckedChanged );
            // 
            // rbScale
            // 
            this.rbScale.AutoSize = true;
            this.rbScale.Checked = true;
            this.rbScale.Location = new System.Drawing.Point( 13, 20 );
            this.rbScale.Name = "rbScale";
            this.rbScale.Size = new System.Drawing.Size( 47, 16 );
            this.rbScale.TabIndex = 16;
            this.rbScale.TabStop = true;
            this.rbScale.Text = "缩放";
            this.rbScale.UseVisualStyleBackColor = true;
            this.rbScale.CheckedChanged += new System.EventHandler( this.rbScale_CheckedChanged );
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add( this.edtColNum );
            this.groupBox4.Controls.Add( this.label12 );
            this.groupBox4.Controls.Add( this.edtMMPerPix );
            this.groupBox4.Controls.Add( this.label11 );
            this.groupBox4.Controls.Add( this.edtLineNum );
            this.groupBox4.Controls.Add( this.label10 );
            this.groupBox4.Controls.Add( this.label9 );
            this.groupBox4.Controls.Add( this.edtCaliTriangleHeight );
            this.groupBox4.Controls.Add( this.edtCaliTriangleWidth );
            this.groupBox4.Controls.Add( this.label8 );
            this.groupBox4.Controls.Add( this.edtLaserWidth );
            this.groupBox4.Controls.Add( this.label7 );
            this.groupBox4.ForeColor = System.Drawing.Color.White;
            this.groupBox4.Location = new System.Drawing.Point( 8, 310 );
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size( 241, 95 );
            this.groupBox4.TabIndex = 16;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "参数";
            // 
            // edtColNum
            // 
            this.edtColNum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtColNum.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtColNum.Location = new System.Drawing.Point( 193, 63 );
            this.edtColNum.Name = "edtColNum";
            this.edtColNum.Size = new System.Drawing.Size( 38, 23 );
            this.edtColNum.TabIndex = 27;
            this.edtColNum.Text = "500";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point( 165, 68 );
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size( 29, 12 );
            this.label12.TabIndex = 28;
            this.label12.Text = "列数";
            // 
            // edtMMPerPix
            // 
            this.edtMMPerPix.BackColor = System.Drawing.Color.White;
            this.edtMMPerPix.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtMMPerPix.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtMMPerPix.Location = new System.Drawing.Point( 121, 63 );
            this.edtMMPerPix.Name = "edtMMPerPix";
            this.edtMMPerPix.Size = new System.Drawing.Size( 43, 23 );
            this.edtMMPerPix.TabIndex = 25;
            this.edtMMPerPix.Text = "0.1";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point( 5, 68 );
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size( 113, 12 );
            this.label11.TabIndex = 26;
            this.label11.Text = "横向像素单位(毫米)";
            this.toolTip1.SetToolTip( this.label11, "横方向每个像素对应实际的物理尺寸" );
            // 
            // edtLineNum
            // 
            this.edtLineNum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtLineNum.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtLineNum.Location = new System.Drawing.Point( 193, 39 );
            this.edtLineNum.Name = "edtLineNum";
            this.edtLineNum.Size = new System.Drawing.Size( 38, 23 );
            this.edtLineNum.TabIndex = 23;
            this.edtLineNum.Text = "500";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point( 165, 43 );
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size( 29, 12 );
            this.label10.TabIndex = 24;
            this.label10.Text = "行数";
            this.toolTip1.SetToolTip( this.label10, "结果图片高度, 即每张结果图片由多少帧图片组成" );
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point( 171, 20 );
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size( 11, 12 );
            this.label9.TabIndex = 22;
            this.label9.Text = "X";
            // 
            // edtCaliTriangleHeight
            // 
            this.edtCaliTriangleHeight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtCaliTriangleHeight.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtCaliTriangleHeight.Location = new System.Drawing.Point( 193, 15 );
            this.edtCaliTriangleHeight.Name = "edtCaliTriangleHeight";
            this.edtCaliTriangleHeight.Size = new System.Drawing.Size( 38, 23 );
            this.edtCaliTriangleHeight.TabIndex = 21;
            this.edtCaliTriangleHeight.Text = "10";
            // 
            // edtCaliTriangleWidth
            // 
            this.edtCaliTriangleWidth.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtCaliTriangleWidth.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtCaliTriangleWidth.Location = new System.Drawing.Point( 121, 15 );
            this.edtCaliTriangleWidth.Name = "edtCaliTriangleWidth";
            this.edtCaliTriangleWidth.Size = new System.Drawing.Size( 43, 23 );
            this.edtCaliTriangleWidth.TabIndex = 19;
            this.edtCaliTriangleWidth.Text = "10";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point( 6, 21 );
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size( 101, 12 );
            this.label8.TabIndex = 20;
            this.label8.Text = "标定齿宽高(毫米)";
            // 
            // edtLaserWidth
            // 
            this.edtLaserWidth.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtLaserWidth.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtLaserWidth.Location = new System.Drawing.Point( 121, 39 );
            this.edtLaserWidth.Name = "edtLaserWidth";
            this.edtLaserWidth.Size = new System.Drawing.Size( 43, 23 );
            this.edtLaserWidth.TabIndex = 17;
            this.edtLaserWidth.Text = "10";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point( 6, 44 );
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size( 89, 12 );
            this.label7.TabIndex = 18;
            this.label7.Text = "激光线宽(像素)";
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add( this.chkFrame );
            this.groupBox5.Controls.Add( this.chk3D );
            this.groupBox5.Controls.Add( this.btnTest );
            this.groupBox5.Controls.Add( this.edtTriggerInteval );
            this.groupBox5.Controls.Add( this.label5 );
            this.groupBox5.ForeColor = System.Drawing.Color.White;
            this.groupBox5.Location = new System.Drawing.Point( 8, 414 );
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size( 241, 47 );
            this.groupBox5.TabIndex = 17;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "软触发测试";
            // 
            // chkFrame
            // 
            this.chkFrame.AutoSize = true;
            this.chkFrame.Location = new System.Drawing.Point( 202, 19 );
            this.chkFrame.Name = "chkFrame";
            this.chkFrame.Size = new System.Drawing.Size( 36, 16 );
            this.chkFrame.TabIndex = 19;
            this.chkFrame.Text = "框";
            this.chkFrame.UseVisualStyleBackColor = true;
            this.chkFrame.CheckedChanged += new System.EventHandler( this.chkFrame_CheckedChanged );
            // 
            // chk3D
            // 
            this.chk3D.AutoSize = true;
            this.chk3D.Location = new System.Drawing.Point( 160, 20 );
            this.chk3D.Name = "chk3D";
            this.chk3D.Size = new System.Drawing.Size( 36, 16 );
            this.chk3D.TabIndex = 1;
            this.chk3D.Text = "3D";
            this.chk3D.UseVisualStyleBackColor = true;
            this.chk3D.CheckedChanged += new System.EventHandler( this.chk3D_CheckedChanged );
            // 
            // btnTest
            // 
            this.btnTest.BackColor = System.Drawing.Color.Brown;
            this.btnTest.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTest.ForeColor = System.Drawing.Color.White;
            this.btnTest.Location = new System.Drawing.Point( 90, 15 );
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size( 60, 23 );
            this.btnTest.TabIndex = 16;
            this.btnTest.Text = "测试";
            this.btnTest.UseVisualStyleBackColor = false;
            this.btnTest.Click += new System.EventHandler( this.btnTest_Click );
            // 
            // edtTriggerInteval
            // 
            this.edtTriggerInteval.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtTriggerInteval.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtTriggerInteval.Location = new System.Drawing.Point( 58, 15 );
            this.edtTriggerInteval.Name = "edtTriggerInteval";
            this.edtTriggerInteval.Size = new System.Drawing.Size( 28, 23 );
            this.edtTriggerInteval.TabIndex = 14;
            this.edtTriggerInteval.Text = "10";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point( 5, 21 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 53, 12 );
            this.label5.TabIndex = 15;
            this.label5.Text = "触发间隔";
            // 
            // timerRender
            // 
            this.timerRender.Interval = 50;
            this.timerRender.Tick += new System.EventHandler( this.timerRender_Tick );
            // 
            // timerTriggerView
            // 
            this.timerTriggerView.Interval = 200;
            this.timerTriggerView.Tick += new System.EventHandler( this.timerTriggerView_Tick );
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add( this.edtThreadNum );
            this.groupBox6.ForeColor = System.Drawing.Color.White;
            this.groupBox6.Location = new System.Drawing.Point( 8, 255 );
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size( 82, 47 );
            this.groupBox6.TabIndex = 18;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "处理线程数";
            // 
            // edtThreadNum
            // 
            this.edtThreadNum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.edtThreadNum.Font = new System.Drawing.Font( "宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 134 ) ) );
            this.edtThreadNum.Location = new System.Drawing.Point( 20, 18 );
            this.edtThreadNum.Name = "edtThreadNum";
            this.edtThreadNum.Size = new System.Drawing.Size( 40, 23 );
            this.edtThreadNum.TabIndex = 14;
            this.edtThreadNum.Text = "3";
            this.edtThreadNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point( 249, 14 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 533, 12 );
            this.label4.TabIndex = 19;
            this.label4.Text = "【鼠标左击视图中红色点添加十字点，再次点击改变是十字点属性，右击十字点删除点击的十字点】";
            // 
            // timerShine
            // 
            this.timerShine.Interval = 500;
            this.timerShine.Tick += new System.EventHandler( this.timerShine_Tick );
            // 
            // btnSave3D
            // 
            this.btnSave3D.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.btnSave3D.BackColor = System.Drawing.Color.Brown;
            this.btnSave3D.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave3D.ForeColor = System.Drawing.Color.White;
            this.btnSave3D.Location = new System.Drawing.Point( 569, 475 );
            this.btnSave3D.Name = "btnSave3D";
            this.btnSave3D.Size = new System.Drawing.Size( 117, 37 );
            this.btnSave3D.TabIndex = 5;
            this.btnSave3D.Text = "保存三维图";
            this.btnSave3D.UseVisualStyleBackColor = false;
            this.btnSave3D.Click += new System.EventHandler( this.btnSave3D_Click );
            // 
            // btnLoad3D
            // 
            this.btnLoad3D.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.btnLoad3D.BackColor = System.Drawing.Color.Brown;
            this.btnLoad3D.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLoad3D.ForeColor = System.Drawing.Color.White;
            this.btnLoad3D.Location = new System.Drawing.Point( 693, 475 );
            this.btnLoad3D.Name = "btnLoad3D";
            this.btnLoad3D.Size = new System.Drawing.Size( 117, 37 );
            this.btnLoad3D.TabIndex = 13;
            this.btnLoad3D.Text = "加载三维图";
            this.btnLoad3D.UseVisualStyleBackColor = false;
            this.btnLoad3D.Click += new System.EventHandler( this.btnLoad3D_Click );
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "RAW16|*.raw";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "RAW16|*.raw";
            // 
            // frmConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 64 ) ) ) ), ( (int)( ( (byte)( 64 ) ) ) ), ( (int)( ( (byte)( 64 ) ) ) ) );
            this.ClientSize = new System.Drawing.Size( 813, 521 );
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.groupBox6 );
            this.Controls.Add( this.groupBox5 );
            this.Controls.Add( this.groupBox4 );
            this.Controls.Add( this.groupBox3 );
            this.Controls.Add( this.tcPages );
            this.Controls.Add( this.btnLoad3D );
            this.Controls.Add( this.btnCancel );
            this.Controls.Add( this.groupBox2 );
            this.Controls.Add( this.btnSave3D );
            this.Controls.Add( this.groupBox1 );
            this.Controls.Add( this.btnOK );
            this.MinimumSize = new System.Drawing.Size( 800, 560 );
            this.Name = "frmConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "相机设定";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.frmConfig_FormClosing );
            this.groupBox1.ResumeLayout( false );
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout( false );
            this.groupBox2.PerformLayout();
            this.tcPages.ResumeLayout( false );
            this.tpResult.ResumeLayout( false );
            this.pnlResult.ResumeLayout( false );
            ( (System.ComponentModel.ISupportInitialize)( this.pbResult3D ) ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)( this.pbResult ) ).EndInit();
            this.groupBox3.ResumeLayout( false );
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout( false );
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout( false );
            this.groupBox5.PerformLayout();
            this.groupBox6.ResumeLayout( false );
            this.groupBox6.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion






    }
}
