using System;
using System.Windows.Controls;

namespace VStart.UControl
{
    // Placeholder until issue 9 (controls) fills it.
    public partial class LoadingWait : UserControl
    {
        public LoadingWait()
        {
            InitializeComponent();
        }

        public void Start() { throw new NotImplementedException(); }
        public void Stop() { throw new NotImplementedException(); }
    }
}
