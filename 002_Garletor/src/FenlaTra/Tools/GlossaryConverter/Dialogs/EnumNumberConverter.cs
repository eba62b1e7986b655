using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
	// used to bind the attribute values' checkbox lists to the selected attributes
	// needed because the values are numbers, while WPF represents enums as strings

	public class EnumNumberConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			if( value == null )
				return null;
			if( targetType.IsEnum )
				return Enum.ToObject(targetType, value);
			if( value.GetType().IsEnum )
				return System.Convert.ChangeType( value, Enum.GetUnderlyingType( value.GetType() ) );
			return null;
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			return Convert( value, targetType, parameter, culture );
		}
	}
}
