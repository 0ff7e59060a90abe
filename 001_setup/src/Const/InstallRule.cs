/*
 * View model for one row of an install-condition check: a rule text and a three-way result. The
 * text, icon, colour and button visibility are all computed from State on every read. True maps to
 * passed, false to failed and null to a warning, so the four values always agree. The class raises
 * no change notifications, so a binding only sees new values when it reads again.
 */
using System.Windows;
using System.Windows.Media;

namespace VelsaZo
{
    public class InstallRule
    {
        /// <summary>
        /// 规则
        /// </summary>
        private string rule;

        public string Rule
        {
            get { return rule; }
            set { rule = value; }
        }

        /// <summary>
        /// 是否通过
        /// </summary>
        private bool? state;

        public bool? State
        {
            get {

                return state;
            }
            set { state = value; }
        }

        /// <summary>
        /// This backing field and the ones after it are overwritten on every get and have no
        /// setters, so they serve only as scratch storage for the computed properties.
        /// </summary>
        private string stateName;

        public string StateName
        {
            get {

                if (state == true)
                {
                    stateName = "已通过";
                }
                else if (state == false)
                {
                    stateName = "未通过";
                }
                else
                {
                    stateName = "已安装jdk1.8或以上版本，但无法确定是32位还是64位";
                }

                return stateName;
            }
           
        }

        private string imageName;

        public string ImageName
        {
            get {

                if (state == true)
                {
                    imageName = "/setup;component/Images/right.png";
                }
                else if (state == false)
                {
                    imageName = "/setup;component/Images/wrong.png";
                }
                else {
                    imageName = "/setup;component/Images/warning.png";
                }
                
                return imageName;
            }
            
        }
        /// <summary>
        /// 通过的时候隐藏安装按钮
        /// </summary>
        private Visibility installButtonVisibility;

        public Visibility InstallButtonVisibility
        {
            // Only a passed rule hides the install button; a failed rule and an undetermined rule
            // both keep it visible.
            get {

                if (state == true)
                {
                    installButtonVisibility = Visibility.Collapsed;
                }
                else if (state == false)
                {
                    installButtonVisibility = Visibility.Visible;
                }
                else {
                    installButtonVisibility = Visibility.Visible;
                }
                
                return installButtonVisibility;
            }
            
        }

        private SolidColorBrush stateNameForeground;

        public SolidColorBrush StateNameForeground
        {
            get {
                // True and false build a new brush on each read, while null returns the shared
                // OrangeRed brush.
                if (state == true)
                {
                    stateNameForeground = new SolidColorBrush(Color.FromRgb(004, 034, 113));
                }
                else if (state == false)
                {
                    stateNameForeground = new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
                }
                else {
                    stateNameForeground = Brushes.OrangeRed;
                }
                
                return stateNameForeground;
            }
            
        }
    }


}
