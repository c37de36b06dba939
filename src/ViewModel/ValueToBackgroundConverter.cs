/*
 * Colors a background from a DI valve startup time: zero or below gives RedBrush, up to
 * WarningThreshold gives OrangeBrush, and a larger value or null gives DefaultBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace HRR.ViewModel
{
    class ValueToBackgroundConverter : IValueConverter
    {
        public static readonly SolidColorBrush DefaultBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF157ABC");
        public static readonly SolidColorBrush RedBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFF6961");
        public static readonly SolidColorBrush OrangeBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFB347");

        // The threshold value corresponds to the 60s valve warm-up time + the 40s time needed for the D.I. to decrease by the pulsewidth
        private const int WarningThreshold = 100;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // A non-null value must be a boxed int or the cast throws; for example, 45 is
                // above zero and at most 100, so it yields OrangeBrush.
                int dIValveStartupTime = (int)value;
                if (dIValveStartupTime <= 0)
                {
                    return RedBrush;
                }

                if (dIValveStartupTime <= WarningThreshold)
                {
                    return OrangeBrush;
                }
            }
            return DefaultBrush;
        }

        /// <summary>
        /// Conversion is one-way; any value converts back to 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
