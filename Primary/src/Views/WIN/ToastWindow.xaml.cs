/*
 * A topmost window that shows a tip text and displays itself from the constructor. A one-shot
 * DispatcherTimer closes it after the given number of seconds.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace Primary.Views.WIN
{
    public partial class ToastWindow : Window
    {
        public ToastWindow(string aTip,double time)
        {
            InitializeComponent();
            this.Topmost = true;
            Tip.Content= aTip;
            StartCloseTimer(time);
            this.Show();
        }

        private void StartCloseTimer(double time)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(time);
            timer.Tick += TimerTick;
            timer.Start();
        }

        /// <summary>
        /// The handler stops the timer and unsubscribes, so it runs once. For example, a time of
        /// 2.5 closes the window about 2.5 seconds after construction.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            timer.Tick -= TimerTick;
            this.Close();
        }
    }
}
