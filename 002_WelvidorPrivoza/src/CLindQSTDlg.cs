/*
 * Modal Windows Forms dialog that hosts a WebBrowser filling most of the window, with OK and
 * Cancel buttons below it. The constructor loads a local waiting page, and the caller then points
 * the browser at the real page through setUrl. The chosen button sets DialogResult, which the
 * caller reads after ShowDialog.
 */
namespace Welvidor.Privoza
{
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Welvidor.RevitCommonUtils;

public class CLindQSTDlg :	System.Windows.Forms.Form
{
    private System.ComponentModel.Container components = null;

    public CLindQSTDlg() {
		//
		// Required for Windows Form Designer support
		//
		this.InitializeComponent();

        // The title appends the version that StaticUtils reports for this assembly.
        Text = "Privoza Revit Plugin" + " " + StaticUtils.getPluginVersion( this );
	    // start with 'Please wait' page
	    string path = Path.GetDirectoryName( this.GetType().Assembly.Location );
	    // please_wait.html must sit in the same folder as the plugin assembly. The path is
	    // absolute, so setUrl accepts it as a file URI.
	    setUrl( path + @"\please_wait.html" );

        // set window icon
        Icon = new Icon( System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream( "Logo.ico" ) );
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
        base.Dispose( disposing );
	}

    /// <summary>
    /// The string must be an absolute URI, such as a full web address or a rooted file path.
    /// Otherwise the Uri constructor throws UriFormatException.
    /// </summary>
    public void setUrl( string url ) {

        // Set the source url for the web browser control
        m_webBrowser.Url = new Uri( url, UriKind.Absolute );
    } 
    
    private System.Windows.Forms.Button m_buttonOK;
    private System.Windows.Forms.Button m_buttonCancel;
    private System.Windows.Forms.WebBrowser m_webBrowser;

    private void buttonOK_Click(object sender, System.EventArgs e)
    {
         DialogResult = DialogResult.OK;
         Close();
    }

    private void buttonCancel_Click(object sender, System.EventArgs e)
    {
         DialogResult = DialogResult.Cancel;
         Close();
    }


	private void InitializeComponent()
	{
        this.m_buttonOK = new System.Windows.Forms.Button();
        this.m_buttonCancel = new System.Windows.Forms.Button();
        this.m_webBrowser = new System.Windows.Forms.WebBrowser();
        this.SuspendLayout();
        // 
        // m_buttonOK
        // 
        this.m_buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.m_buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.m_buttonOK.Location = new System.Drawing.Point( 1010, 820 );
        this.m_buttonOK.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
        this.m_buttonOK.Name = "m_buttonOK";
        this.m_buttonOK.RightToLeft = System.Windows.Forms.RightToLeft.No;
        this.m_buttonOK.Size = new System.Drawing.Size(112, 35);
        this.m_buttonOK.TabIndex = 0;
        this.m_buttonOK.Text = "OK";
        this.m_buttonOK.UseVisualStyleBackColor = true;
        this.m_buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
        // 
        // m_buttonCancel
        // 
        this.m_buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        this.m_buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.m_buttonCancel.Location = new System.Drawing.Point( 1132, 820);
        this.m_buttonCancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
        this.m_buttonCancel.Name = "m_buttonCancel";
        this.m_buttonCancel.Size = new System.Drawing.Size(112, 35);
        this.m_buttonCancel.TabIndex = 1;
        this.m_buttonCancel.Text = "Cancel";
        this.m_buttonCancel.UseVisualStyleBackColor = true;
        this.m_buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
        // 
        // m_webBrowser
        // 
        this.m_webBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
        this.m_webBrowser.Location = new System.Drawing.Point( -1, 1 );
        this.m_webBrowser.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
        this.m_webBrowser.MinimumSize = new System.Drawing.Size(30, 31);
        this.m_webBrowser.Name = "m_webBrowser";
        this.m_webBrowser.Size = new System.Drawing.Size(1258, 809);
        this.m_webBrowser.TabIndex = 2;
        // 
        // CLindQSTDlg
        // 
        this.AcceptButton = this.m_buttonOK;
        this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.m_buttonCancel;
        this.ClientSize = new System.Drawing.Size( 1258, 865 );
        this.Controls.Add(this.m_webBrowser);
        this.Controls.Add(this.m_buttonCancel);
        this.Controls.Add(this.m_buttonOK);
        this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
        this.Name = "CLindQSTDlg";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.ResumeLayout(false);

	}
}
}
