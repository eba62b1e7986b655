using System;
using System.Globalization;
using System.Windows.Data;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
	public class BoolRadioConverter : IValueConverter
	{
		public bool Inverse { get; set; }

		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			var boolValue = ( bool )value;
			return Inverse ? !boolValue : boolValue;
		}

		// convert a radio button's (checked) value for two-way binding
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			if( !( bool )value ) // uncheck event gives false
				return null;
			return !Inverse; // return "true" or an Inverse
		}
	}
}
