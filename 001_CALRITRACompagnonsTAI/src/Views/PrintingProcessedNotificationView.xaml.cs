/*
 * Code-behind for a notification balloon whose content and layout come from its markup.
 */
using System.Windows;

namespace CALRITRA.Compagnons.TAI.Views
{
    public partial class PrintingProcessedNotificationView : NotificationBalloon
    {
        public PrintingProcessedNotificationView()
        {
            InitializeComponent();
        }
    }
}
