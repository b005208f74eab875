/*
 * Shows a topmost message window as soon as it is constructed and closes it after the given number
 * of seconds.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace RPT.Views.WIN
{
    /// <summary>
    /// ToastWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToastWindow : Window
    {
        public ToastWindow(string aTip, double time)
        {
            InitializeComponent();
            this.Topmost = true;
            Tip.Content = aTip;
            StartCloseTimer(time);
            this.Show();
        }

        private void StartCloseTimer(double time)
        {
            // A DispatcherTimer ticks on the UI thread, so the tick handler can close the window
            // directly.
            DispatcherTimer dtimer = new DispatcherTimer();
            dtimer.Interval = TimeSpan.FromSeconds(time);
            dtimer.Tick += new EventHandler(TimerTick);
            dtimer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            DispatcherTimer dtimer = (DispatcherTimer)sender;
            // Stopping the timer and unsubscribing the handler makes it fire only once.
            dtimer.Stop();
            dtimer.Tick -= new EventHandler(TimerTick);
            this.Close();
        }
    }
}
