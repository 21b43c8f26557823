/*
 * Lets the user pick a class icon for the Shortcut passed in as DataContext, from the PNG files in
 * the application's Icon\Class folder. Each base image is shown at 40 by 40 and registered as
 * "img_" plus its lowercased name, so the current choice can be found with FindName. Files whose
 * name contains "_s" are the highlighted variants shown for the chosen icon. All changes go to a
 * clone, and only OK writes that clone back to DataContext.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VStart.Common;
using VStart.Controller;
using VStart.Model;

namespace VStart.View
{
    /// <summary>
    /// Icon selection
    /// </summary>
    public partial class SelectIcon : Window
    {
        /// <summary>
        /// Working copy whose Icon holds the tag of the highlighted image; it is empty while one
        /// selection is swapped for another.
        /// </summary>
        Shortcut scSelect;

        public SelectIcon()
        {
            scSelect = new Shortcut();
            InitializeComponent();
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            this.xfMain.Title = My.Res( "Main.Menu.SelectIcon" );
            this.Topmost = ( Config.AlwaysTop == 1 );

            LoadIcons();
        }

        private void LoadIcons()
        {
            // The caller must set DataContext to a Shortcut before the window loads, or this cast
            // fails.
            Shortcut nshortcut = (Shortcut)this.DataContext;

            scSelect = nshortcut.Clone();
            // A leading backslash is removed so the name can match an image tag, for example
            // "\app" becomes "app".
            if ( scSelect.Icon.Length > 0 && scSelect.Icon.Substring( 0, 1 ).Equals( "\\" ) ) {
                scSelect.Icon = scSelect.Icon.Substring( 1 );
            }

            DirectoryInfo di = My.AppDir( "Icon\\Class" );
            foreach ( FileInfo fi in di.GetFiles( "*.png" ) ) {
                string strName = Path.GetFileNameWithoutExtension( fi.FullName ).ToLower();
                if ( strName.Contains( "_s" ) ) {
                    continue;
                }

                Image iImg = new Image();
                iImg.Tag = strName;
                iImg.Width = 40;
                iImg.Height = 40;
                iImg.Stretch = Stretch.None;
                iImg.Cursor = Cursors.Hand;
                iImg.MouseEnter += iImg_MouseEnter;
                iImg.MouseLeave += iImg_MouseLeave;
                iImg.MouseLeftButtonDown += Image_MouseLeftButtonDown;
                // Unselected images sit at 0.7 opacity; hovering or being selected raises them to
                // 1.
                iImg.Opacity = 0.7;

                if ( nshortcut.Icon.ToLower().Equals( strName ) ) {
                    iImg.Source = IconHelper.GetPictureImage( di.FullName + "\\" + strName + "_s.png" );
                    iImg.Opacity = 1;
                } else {
                    iImg.Source = IconHelper.GetPictureImage( fi.FullName );
                }

                this.wpList.RegisterName( "img_" + strName, iImg );
                this.wpList.Children.Add( iImg );
            }

            scrList.IsEnabled = true;
            scrList.Opacity = 1;

            // If the stored icon matches no image, the first image is selected instead, so at
            // least one PNG must be present.
            SelectedImage( scSelect.Icon );
        }

        private void Image_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // The old selection gets its normal image back before the clicked one is highlighted
            // and stored.
            UnSelectedImage();

            Image selectImage = (Image)sender;

            selectImage.Source = IconHelper.GetPictureImage( My.AppPath( "Icon\\Class\\" + selectImage.Tag.ToString() + "_s.png" ) );

            scSelect.Icon = selectImage.Tag.ToString();
        }

        private void iImg_MouseLeave( object sender, MouseEventArgs e )
        {
            Image nImg = (Image)sender;
            // The selected image keeps full opacity when the mouse leaves; tags are lowercased, so
            // the icon is lowercased before comparing.
            if ( !scSelect.Icon.ToLower().Equals( nImg.Tag.ToString() ) ) {
                nImg.Opacity = 0.7;
            }
        }

        private void iImg_MouseEnter( object sender, MouseEventArgs e )
        {
            Image nImg = (Image)sender;
            nImg.Opacity = 1;
        }

        private void xfMain_CloseClick( object sender, RoutedEventArgs e )
        {
            this.Close();
        }

        private void btOK_Click( object sender, RoutedEventArgs e )
        {
            // The caller reads the chosen icon from DataContext after the dialog returns true;
            // closing any other way leaves the original Shortcut untouched.
            this.DataContext = scSelect.Clone();
            DialogResult = true;
            this.Close();
        }

        private void SelectedImage( string imageTag )
        {
            Image iSelect = this.wpList.FindName( "img_" + imageTag ) as Image;
            if ( iSelect == null ) {
                iSelect = (Image)this.wpList.Children[ 0 ];
            }

            scSelect.Icon = iSelect.Tag.ToString();
            iSelect.Source = IconHelper.GetPictureImage( My.AppPath( "Icon\\Class\\" + iSelect.Tag.ToString() + "_s.png" ) );
            iSelect.Opacity = 1;
        }

        private void UnSelectedImage()
        {
            if ( string.IsNullOrEmpty( scSelect.Icon ) ) {
                return;
            }

            Image iUnSelect = this.wpList.FindName( "img_" + scSelect.Icon ) as Image;
            if ( iUnSelect != null ) {
                iUnSelect.Source = IconHelper.GetPictureImage( My.AppPath( "Icon\\Class\\" + iUnSelect.Tag.ToString() + ".png" ) );
            }
            scSelect.Icon = "";
        }
    }
}
