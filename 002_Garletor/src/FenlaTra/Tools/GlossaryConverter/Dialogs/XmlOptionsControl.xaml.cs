/*
 * Sets up the XML options panel by localising its two check boxes and attaching a tooltip text
 * from the resource library to each. A double-click on the panel passes the panel to
 * GatherHotkeys.
 */
using System.Windows;
using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using static Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.XamlHelper;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    /// <summary>
    /// Interaction logic for XmlOptionsControl.xaml
    /// </summary>
    public partial class XmlOptionsControl : UserControl
    {
        public XmlOptionsControl()
        {
            InitializeComponent();
            chkWriteDoctype.Localise();
            chkResolveXmlEntities.Localise();
            chkWriteDoctype.SetToolTip(ResourceLibrary.GetString("TtWriteDoctype"));
            chkResolveXmlEntities.SetToolTip(ResourceLibrary.GetString("TtResolveXmlEntities"));
        }

        /// <summary>
        /// This is the same double-click hookup used by the other option panels in this folder.
        /// </summary>
        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GatherHotkeys(this);
        }
    }
}
