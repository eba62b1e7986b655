/*
 * Binds an enum property to a group of buttons. Convert checks a button when the value's name
 * equals its parameter, ignoring case. ConvertBack parses the parameter into the enum only for a
 * checked button.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs {
	public class EnumToBoolConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// A null value or parameter shows the button as unchecked.
			if (value == null || parameter == null)
				return false;
			string checkValue = value.ToString();
			string targetValue = parameter.ToString();
			return checkValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null || parameter == null)
				return null;
			bool useValue = (bool)value;
			string targetValue = parameter.ToString();
			if (useValue)
				return Enum.Parse(targetType, targetValue);
			return Binding.DoNothing; // an unchecked button leaves the value to the checked one
		}
	}
}
