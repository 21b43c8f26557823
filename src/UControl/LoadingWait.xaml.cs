using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VStart.UControl
{
    /// <summary>
    /// LoadingWait.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingWait : UserControl
    {
        public LoadingWait()
        {
            InitializeComponent();
            // Main shows the control at start-up without calling Start, so it turns once loaded.
            this.Loaded += delegate { Start(); };
        }

        public void Start()
        {
            DoubleAnimation turn = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            turn.RepeatBehavior = RepeatBehavior.Forever;
            rtMain.BeginAnimation(RotateTransform.AngleProperty, turn);
        }

        public void Stop()
        {
            rtMain.BeginAnimation(RotateTransform.AngleProperty, null);
        }
    }
}
