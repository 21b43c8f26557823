/*
 * Loads a shortcut's icon away from the UI thread and shows it in an Image control. The delegate's
 * BeginInvoke runs GetIcon, and its completion callback queues resultHandler on the Image's
 * dispatcher at Background priority. There, EndInvoke collects the icon and assigns it to Source.
 * IconShortcut and IconBindImage must be set before the call.
 */
using System;
using System.Windows.Threading;
using VStart.Model;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace VStart.Controller
{
    public class DispatcherHelper
    {
        #region 属性
        private Shortcut _iconshortcut;
        private Image _iconbindimage;
        
        public Shortcut IconShortcut
        {
            get { return _iconshortcut; }
            set { _iconshortcut = value; }
        }

        public Image IconBindImage
        {
            get { return _iconbindimage; }
            set { _iconbindimage = value; }
        }
        #endregion

        /// <summary>  
        /// Update Icon  
        /// </summary>  
        public void DispatcherGetIcon()
        {
            var asyncAction = new Func<BitmapImage>(GetIcon);

            var resultHandler = new Action<IAsyncResult>(asyncResult =>
                                                             {
                                                                 // EndInvoke runs on the UI thread here, so an
                                                                 // exception thrown by GetIcon is rethrown on that
                                                                 // thread.
                                                                 var result =
                                                                     asyncAction.EndInvoke(asyncResult);
                                                                 UpdateIconBindImageSource(result);
                                                             });

            // The completion callback runs on a worker thread, so it only queues the handler and
            // never sets the Image itself.
            asyncAction.BeginInvoke(asyncResult => IconBindImage.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                               resultHandler, asyncResult), null);
        }

        private BitmapImage GetIcon()
        {
            return IconHelper.GetShortCutIcon(IconShortcut);
        }

        private void UpdateIconBindImageSource(BitmapImage icon)
        {
            IconBindImage.Source = icon;
            
        }
    }
}
