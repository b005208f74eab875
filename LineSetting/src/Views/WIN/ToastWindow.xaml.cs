/*
 * Shows a topmost message window that closes itself after a given number of seconds, using a
 * DispatcherTimer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LineSetting.Views.WIN
{
    /// <summary>
    /// Interaction logic for ToastWindow.xaml
    /// </summary>
    public partial class ToastWindow : Window
    {
        /// <summary>
        /// The window shows itself as soon as it is built; time is in seconds, so 2.5 closes it
        /// after 2.5 seconds.
        /// </summary>
        public ToastWindow(string aTip,double time)
        {
            InitializeComponent();
            this.Topmost = true;
            Tip.Content = aTip;
            StartCloseTimer(time);
            this.Show();
           
        }

      

        private void StartCloseTimer(double time)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(time);
            timer.Tick += new EventHandler(TimerTick);
            timer.Start();
        }

        /// <summary>
        /// Stops and detaches the timer before closing, so it fires only once.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer timer = (System.Windows.Threading.DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= new EventHandler(TimerTick);
            this.Close();
        }
      
    }
}
