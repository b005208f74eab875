/*
 * Shows a topmost window with a tip message as soon as it is constructed, then closes it after the
 * given number of seconds through a one-shot DispatcherTimer. For example, a time of 2.5 closes it
 * about 2.5 seconds after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SYS.Views.WIN
{
    /// <summary>
    /// Interaction logic for ToastWindow.xaml
    /// </summary>
    public partial class ToastWindow : System.Windows.Window
    {
       

        public ToastWindow(string aTip,double time)
        {
           

            InitializeComponent();
            this.Topmost = true;
            this.Tip.Content = aTip;
            StartCloseTimer(time);
            this.Show();

            
        }

        //定时器实现关闭当前窗体
        private void StartCloseTimer(double time)
        {
            System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(time);
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            System.Windows.Threading.DispatcherTimer timer = (System.Windows.Threading.DispatcherTimer)sender;
            // Stopping the timer and unhooking the handler makes it fire only once, and leaves no
            // reference from the timer back to the closed window.
            timer.Stop();
            timer.Tick -= timer_Tick;
            this.Close();
        }
    }
}
