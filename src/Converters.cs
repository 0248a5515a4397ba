/*
 * WPF value converters that map a bound value to Visibility. One shows an element while a count is
 * empty; the other maps a bool both ways, inverted when the parameter is the string "1".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuickRecorder {
  public class EmptyToShowConverter : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Only a positive int collapses the element: 3 gives Collapsed, while 0, a negative number,
      // null or a non-int gives Visible.
      if (value is int && (int)value > 0)
        return Visibility.Collapsed;
      else
        return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      // This converter works in one direction only.
      throw new NotSupportedException();
    }
  }

  public class BooleanToVisibilityConverter : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // The value must be a bool; any other value makes this cast throw.
      bool b = (bool)value;
      if (parameter != null && parameter is string && (parameter as string) == "1")
        b = !b;
      return b ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      // Hidden counts as not visible here, the same as Collapsed.
      if (parameter != null && parameter is string && (parameter as string) == "1")
        return ((Visibility)value) != Visibility.Visible;
      else
        return ((Visibility)value) == Visibility.Visible;
    }
  }
}
