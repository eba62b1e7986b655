using System.Drawing;
using System.Windows.Forms;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
	/// <summary>
	/// Used to generate column widths that more reflect display requirements.
	/// This is purely empirical, as I can't find anything in the Excel API
	/// that derives column height and/or width based on the font size and
	/// dimensions.
	/// 
	/// Algorithm:
	/// 
	/// 1. Calculate how wide a calibration string is when measured by System.Drawing.Font.MeasureString
	/// 2. Compare against a known value
	/// </summary>
	internal class WidthCalculator
	{
		/// <summary>
		/// The text is measured once to scale all later widths against the fixed reference width
		/// below.
		/// </summary>
		private const string _calibrationString = "It will be the first official day of autumn on Saturday 23 September. It's known as the autumn equinox.";
		private const double _calibrationValue = 631;
		private const int _maxColWidth = 600;
		private double _widthUnit;
		private double _factor = 1.0f;

		Font _font = new Font(
							new Font("Calibri", 11, FontStyle.Regular),
							FontStyle.Bold);

		public WidthCalculator()
		{
			double calibrationWidth = PixWidth(_calibrationString);
			// If the calibration text renders wider than 631, every width is scaled up by the same
			// ratio.
			_factor = calibrationWidth / _calibrationValue;

			// Width of one "0" averaged over 15 of them, which serves as the column width unit.
			_widthUnit = PixWidth("000000000000000") / 15;
		}

		public int MeasureXlsx(string text)
		{
			// "000" adds padding of three digit widths; the result is capped at 600 before
			// conversion.
			double w = PixWidth(text + "000");
			if (w > _maxColWidth)
				w = _maxColWidth;
			return (int)(w / _widthUnit);
		}

		public int MeasureXls(string text)
		{
			// The xls format counts column width in 1/256 of a character, so 10 characters becomes
			// 2560.
			return MeasureXlsx(text) * 256;
		}

		private double PixWidth(string text)
		{
			Size size = TextRenderer.MeasureText(text, _font);
			return size.Width * _factor;
		}
	}
}
