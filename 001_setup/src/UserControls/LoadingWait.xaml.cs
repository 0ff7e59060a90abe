/*
 * Spinner control: the constructor starts an endless one-second rotation from 0 to 360 degrees on
 * the rotate transform, and Stop removes that animation and collapses the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VelsaZo.UserControls
{
    /// <summary>
    /// LoadingWait.xaml 的交互逻辑：页面工作时转动的等待动画
    /// </summary>
    public partial class LoadingWait : UserControl
    {
        public LoadingWait()
        {
            InitializeComponent();
            rotate.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });
        }

        /// <summary>
        /// 停止动画并隐藏
        /// </summary>
        public void Stop()
        {
            // Passing null clears the animation, so the angle returns to its base value.
            rotate.BeginAnimation(RotateTransform.AngleProperty, null);
            Visibility = Visibility.Collapsed;
        }
    }
}
