namespace MFGeoViewer
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Resco.Controls.OutlookControls.GradientColor gradientColor1 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor2 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor3 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor4 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor5 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor6 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor7 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor8 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor9 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor10 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor11 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor12 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor13 = new Resco.Controls.OutlookControls.GradientColor();
            Resco.Controls.OutlookControls.GradientColor gradientColor14 = new Resco.Controls.OutlookControls.GradientColor();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonSearch = new Resco.Controls.OutlookControls.ImageButton();
            this.buttonInfo = new Resco.Controls.OutlookControls.ImageButton();
            this.btDummy = new Resco.Controls.OutlookControls.ImageButton();
            this.buttonBack = new Resco.Controls.OutlookControls.ImageButton();
            this.buttonReturn = new Resco.Controls.OutlookControls.ImageButton();
            this.buttonPlus = new Resco.Controls.OutlookControls.ImageButton();
            this.buttonText = new Resco.Controls.OutlookControls.ImageButton();
            this.buttonMinus = new Resco.Controls.OutlookControls.ImageButton();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.timer1 = new System.Windows.Forms.Timer();
            this.timer2 = new System.Windows.Forms.Timer();
            this.geoViewerControl1 = new GeoViewer.GeoViewerControl();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.buttonSearch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btDummy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonBack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonReturn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPlus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonMinus)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Controls.Add(this.buttonSearch);
            this.panel1.Controls.Add(this.buttonInfo);
            this.panel1.Controls.Add(this.btDummy);
            this.panel1.Controls.Add(this.buttonBack);
            this.panel1.Controls.Add(this.buttonReturn);
            this.panel1.Controls.Add(this.buttonPlus);
            this.panel1.Controls.Add(this.buttonText);
            this.panel1.Controls.Add(this.buttonMinus);
            this.panel1.Location = new System.Drawing.Point(13, 399);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(669, 82);
            this.panel1.TabIndex = 13;
            // 
            // buttonSearch
            // 
            this.buttonSearch.BorderColor = System.Drawing.Color.White;
            this.buttonSearch.BorderCornerSize = 0;
            this.buttonSearch.BorderStyle = Resco.Controls.RescoBorderStyle.Solid;
            this.buttonSearch.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonSearch.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.buttonSearch.GradientColors = gradientColor1;
            this.buttonSearch.GradientColorsPressed = gradientColor2;
            this.buttonSearch.ImageDefault = global::MFGeoViewer.Properties.Resources.Search;
            this.buttonSearch.Location = new System.Drawing.Point(425, 28);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.PressedBorderColor = System.Drawing.Color.White;
            this.buttonSearch.Size = new System.Drawing.Size(77, 32);
            this.buttonSearch.StretchImage = true;
            this.buttonSearch.TabIndex = 16;
            this.buttonSearch.TabStop = false;
            this.buttonSearch.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // buttonInfo
            // 
            this.buttonInfo.BorderColor = System.Drawing.Color.White;
            this.buttonInfo.BorderCornerSize = 0;
            this.buttonInfo.BorderStyle = Resco.Controls.RescoBorderStyle.Solid;
            this.buttonInfo.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonInfo.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.buttonInfo.GradientColors = gradientColor3;
            this.buttonInfo.GradientColorsPressed = gradientColor4;
            this.buttonInfo.ImageDefault = global::MFGeoViewer.Properties.Resources.Wood;
            this.buttonInfo.Location = new System.Drawing.Point(342, 28);
            this.buttonInfo.Name = "buttonInfo";
            this.buttonInfo.PressedBorderColor = System.Drawing.Color.White;
            this.buttonInfo.Size = new System.Drawing.Size(77, 32);
            this.buttonInfo.StretchImage = true;
            this.buttonInfo.TabIndex = 15;
            this.buttonInfo.TabStop = false;
            this.buttonInfo.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.buttonInfo.Click += new System.EventHandler(this.buttonInfo_Click);
            this.buttonInfo.GotFocus += new System.EventHandler(this.buttonBack_GotFocus);
            // 
            // btDummy
            // 
            this.btDummy.BorderCornerSize = 10;
            this.btDummy.BorderStyle = Resco.Controls.RescoBorderStyle.Raised3D;
            this.btDummy.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.btDummy.Location = new System.Drawing.Point(591, 28);
            this.btDummy.Name = "btDummy";
            this.btDummy.Size = new System.Drawing.Size(72, 35);
            this.btDummy.StretchImage = true;
            this.btDummy.TabIndex = 14;
            this.btDummy.TabStop = false;
            this.btDummy.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.btDummy.Click += new System.EventHandler(this.btDummy_Click);
            this.btDummy.KeyDown += new System.Windows.Forms.KeyEventHandler(this.btDummy_KeyDown);
            // 
            // buttonBack
            // 
            this.buttonBack.BorderColor = System.Drawing.Color.White;
            this.buttonBack.BorderCornerSize = 0;
            this.buttonBack.BorderStyle = Resco.Controls.RescoBorderStyle.Solid;
            this.buttonBack.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonBack.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.buttonBack.GradientColors = gradientColor5;
            this.buttonBack.GradientColorsPressed = gradientColor6;
            this.buttonBack.ImageDefault = global::MFGeoViewer.Properties.Resources.Back;
            this.buttonBack.Location = new System.Drawing.Point(12, 28);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.PressedBorderColor = System.Drawing.Color.White;
            this.buttonBack.Size = new System.Drawing.Size(77, 32);
            this.buttonBack.StretchImage = true;
            this.buttonBack.TabIndex = 3;
            this.buttonBack.TabStop = false;
            this.buttonBack.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            this.buttonBack.GotFocus += new System.EventHandler(this.buttonBack_GotFocus);
            // 
            // buttonReturn
            // 
            this.buttonReturn.BorderColor = System.Drawing.Color.White;
            this.buttonReturn.BorderCornerSize = 0;
            this.buttonReturn.BorderStyle = Resco.Controls.RescoBorderStyle.Solid;
            this.buttonReturn.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonReturn.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.buttonReturn.GradientColors = gradientColor7;
            this.buttonReturn.GradientColorsPressed = gradientColor8;
            this.buttonReturn.ImageDefault = global::MFGeoViewer.Properties.Resources.Return;
            this.buttonReturn.Location = new System.Drawing.Point(508, 28);
            this.buttonReturn.Name = "buttonReturn";
            this.buttonReturn.PressedBorderColor = System.Drawing.Color.White;
            this.buttonReturn.Size = new System.Drawing.Size(77, 32);
            this.buttonReturn.StretchImage = true;
            this.buttonReturn.TabIndex = 10;
            this.buttonReturn.TabStop = false;
            this.buttonReturn.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.buttonReturn.Click += new System.EventHandler(this.buttonReturn_Click);
            this.buttonReturn.GotFocus += new System.EventHandler(this.buttonBack_GotFocus);
            // 
            // buttonPlus
            // 
            this.buttonPlus.BorderColor = System.Drawing.Color.White;
            this.buttonPlus.BorderCornerSize = 0;
            this.buttonPlus.BorderStyle = Resco.Controls.RescoBorderStyle.Solid;
            this.buttonPlus.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonPlus.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.buttonPlus.GradientColors = gradientColor9;
            this.buttonPlus.GradientColorsPressed = gradientColor10;
            this.buttonPlus.ImageDefault = global::MFGeoViewer.Properties.Resources.Plus;
            this.buttonPlus.Location = new System.Drawing.Point(95, 28);
            this.buttonPlus.Name = "buttonPlus";
            this.buttonPlus.PressedBorderColor = System.Drawing.Color.White;
            this.buttonPlus.Size = new System.Drawing.Size(77, 32);
            this.buttonPlus.StretchImage = true;
            this.buttonPlus.TabIndex = 7;
            this.buttonPlus.TabStop = false;
            this.buttonPlus.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.buttonPlus.Click += new System.EventHandler(this.buttonPlus_Click);
            this.buttonPlus.GotFocus += new System.EventHandler(this.buttonBack_GotFocus);
            // 
            // buttonText
            // 
            this.buttonText.BorderColor = System.Drawing.Color.White;
            this.buttonText.BorderCornerSize = 0;
            this.buttonText.BorderStyle = Resco.Controls.RescoBorderStyle.Solid;
            this.buttonText.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonText.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.buttonText.GradientColors = gradientColor11;
            this.buttonText.GradientColorsPressed = gradientColor12;
            this.buttonText.ImageDefault = global::MFGeoViewer.Properties.Resources.Gps_off;
            this.buttonText.Location = new System.Drawing.Point(261, 28);
            this.buttonText.Name = "buttonText";
            this.buttonText.PressedBorderColor = System.Drawing.Color.White;
            this.buttonText.Size = new System.Drawing.Size(77, 32);
            this.buttonText.StretchImage = true;
            this.buttonText.TabIndex = 9;
            this.buttonText.TabStop = false;
            this.buttonText.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.buttonText.Click += new System.EventHandler(this.buttonText_Click);
            this.buttonText.GotFocus += new System.EventHandler(this.buttonBack_GotFocus);
            // 
            // buttonMinus
            // 
            this.buttonMinus.BorderColor = System.Drawing.Color.White;
            this.buttonMinus.BorderCornerSize = 0;
            this.buttonMinus.BorderStyle = Resco.Controls.RescoBorderStyle.Solid;
            this.buttonMinus.ButtonStyle = Resco.Controls.OutlookControls.ImageButton.ButtonType.Gradient;
            this.buttonMinus.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.buttonMinus.GradientColors = gradientColor13;
            this.buttonMinus.GradientColorsPressed = gradientColor14;
            this.buttonMinus.ImageDefault = global::MFGeoViewer.Properties.Resources.Minus;
            this.buttonMinus.Location = new System.Drawing.Point(178, 28);
            this.buttonMinus.Name = "buttonMinus";
            this.buttonMinus.PressedBorderColor = System.Drawing.Color.White;
            this.buttonMinus.Size = new System.Drawing.Size(77, 32);
            this.buttonMinus.StretchImage = true;
            this.buttonMinus.TabIndex = 8;
            this.buttonMinus.TabStop = false;
            this.buttonMinus.VistaButtonInflate = new System.Drawing.Size(0, 0);
            this.buttonMinus.Click += new System.EventHandler(this.buttonMinus_Click);
            this.buttonMinus.GotFocus += new System.EventHandler(this.buttonBack_GotFocus);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(530, 12);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(100, 20);
            this.textBox1.TabIndex = 14;
            this.textBox1.Visible = false;
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // geoViewerControl1
            // 
            this.geoViewerControl1.AutoScroll = false;
            this.geoViewerControl1.BackColor = System.Drawing.Color.White;
            this.geoViewerControl1.Location = new System.Drawing.Point(25, 31);
            this.geoViewerControl1.Name = "geoViewerControl1";
            this.geoViewerControl1.Size = new System.Drawing.Size(596, 317);
            this.geoViewerControl1.strIniPath = null;
            this.geoViewerControl1.strPositionPath = null;
            this.geoViewerControl1.TabIndex = 0;
            this.geoViewerControl1.GeoViewerMouseDown += new GeoViewer.GeoViewerControl.MyMouseDown(this.geoViewerControl1_GeoViewerMouseDown);
            this.geoViewerControl1.GeoViewerMouseUp += new GeoViewer.GeoViewerControl.MyMouseUp(this.geoViewerControl1_GeoViewerMouseUp);
            this.geoViewerControl1.GeoViewerMouseMove += new GeoViewer.GeoViewerControl.MyMouseMove(this.geoViewerControl1_GeoViewerMouseMove);
            this.geoViewerControl1.BitmapCreated += new GeoViewer.GeoViewerControl.OnBitmapCreated(this.geoViewerControl1_BitmapCreated);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(694, 493);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.geoViewerControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "GeoViewer";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.buttonSearch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btDummy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonBack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonReturn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonPlus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.buttonMinus)).EndInit();
            this.ResumeLayout(false);

        }

        private Resco.Controls.OutlookControls.ImageButton buttonBack;
        private Resco.Controls.OutlookControls.ImageButton buttonReturn;
        private Resco.Controls.OutlookControls.ImageButton buttonText;
        private Resco.Controls.OutlookControls.ImageButton buttonMinus;
        private Resco.Controls.OutlookControls.ImageButton buttonPlus;
        private System.Windows.Forms.Panel panel1;
        public Resco.Controls.OutlookControls.ImageButton btDummy;
        public GeoViewer.GeoViewerControl geoViewerControl1;
        public System.Windows.Forms.TextBox textBox1;
        private Resco.Controls.OutlookControls.ImageButton buttonInfo;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private Resco.Controls.OutlookControls.ImageButton buttonSearch;
    }
}
