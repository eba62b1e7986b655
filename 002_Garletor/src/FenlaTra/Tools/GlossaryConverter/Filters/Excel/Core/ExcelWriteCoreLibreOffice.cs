/*
 * Builds a spreadsheet through the LibreOffice UNO API and saves it in a format chosen by the
 * target path's extension. Open stores the path and fetches the shared component loader.
 * CreateSpreadSheet then opens a hidden empty Calc document and keeps its first sheet, and the
 * cell, format and width calls write into that sheet. Callers pass 1-based rows and columns, which
 * AddCell and FormatCell shift to UNO's 0-based positions. Close saves to the path given to Open
 * and then disposes the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.table;
using uno;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
	public class ExcelWriteCoreLibreOffice : ExcelWriteCoreBase
	{
		#region Members

		private XSpreadsheetDocument _spreadsheetDocument;
		private XComponentLoader _loader;
		private XComponent _component;

		private XSpreadsheets _worksheets;
		private XIndexAccess _worksheetsIndex;
		private XSpreadsheet _worksheet;

		#endregion // Members

		#region Public Methods

		public override void Open( string path )
		{
			base.Open( path );
			Reports.Log( "Opening file " + path );
			// The loader is read after Initialise runs; without Open, CreateSpreadSheet meets a
			// null loader, which surfaces as the localised can't-create error.
			LibreOfficeFactory.Initialise();
			_loader = LibreOfficeFactory.Loader;
		}

		public override void CreateSpreadSheet()
		{
			try
			{
				string url = "private:factory/scalc";
				var props = new List<PropertyValue>();
				AddProp( props, "Hidden", true );
				// The Hidden property keeps the new Calc document from showing a window, and the
				// document's first sheet receives every cell.
				_component = _loader.loadComponentFromURL( url, "_blank", 0, props.ToArray() );
				_spreadsheetDocument = ( XSpreadsheetDocument )_component;
				_worksheets = _spreadsheetDocument.getSheets();
				_worksheetsIndex = ( XIndexAccess )_worksheets;
				_worksheet = ( XSpreadsheet )_worksheetsIndex.getByIndex( 0 ).Value;
			}
			catch( Exception e )
			{
				// Any UNO or cast failure is rethrown with a localised message, keeping the cause
				// as the inner exception.
				throw new Exception( ResourceLibrary.GetString( "ErrCantCreateWorksheet" ), e );
			}
		}

		public override void AddCell( int row, int column, string value )
		{
			// getCellByPosition takes the column first and then the row, both 0-based, so
			// AddCell(1, 1, ...) writes cell A1.
			column--;
			row--;
			// setString stores the text as is, so a value starting with "=" or looking numeric
			// stays literal text.
			( ( unoidl.com.sun.star.text.XText )_worksheet.getCellByPosition( column, row ) ).setString( value );
		}
		public override void Close()
		{
			// Saving has to come before dispose, as the document is gone once it is disposed.
			SaveAs( _path );

			_worksheet = null;
			if( _component != null )
			{
				_component.dispose();
				_component = null;
			}
		}

		public void SaveAsXls( string path )
		{
			SaveAs(path);
		}

		public void SaveAsCsv( string path )
		{
			SaveAs(path);
		}

		private void SaveAs(string path)
		{
			// The extension loses its dot and is lower-cased, so Terms.XLSX selects the Excel 2007
			// XML filter; any extension not listed throws.
			string ext = System.IO.Path.GetExtension(path).Substring(1).ToLower();
			string format;
			List<PropertyValue> extraProps = null;
		
			switch( ext )
			{
				case "ods":
					format = "calc8";
					break;
				case "xlsx":
					format = "Calc MS Excel 2007 XML";
					break;
				case "xls":
					format = "MS Excel 97";
					break;
				case "txt":
					extraProps = new List<PropertyValue>();
					AddProp( extraProps, "FilterOptions", "9,0,76,1,0,false,true,true" );
					format = "Text - txt - csv (StarCalc)";
					break;
				case "csv":
					extraProps = new List<PropertyValue>();
					AddProp( extraProps, "FilterOptions", "44,34,76,1,,0,false,true,true" );
					format = "Text - txt - csv (StarCalc)";
					break;
				default:
					throw new Exception("unsupported file extension for spreadsheeet");	
			}

			SaveAs( path, format, extraProps );
		}

		private void SaveAs( string path, string format, List<PropertyValue> extraProps )
		{
			var props = new List<PropertyValue>();
			// Overwrite replaces an existing file at the path instead of failing.
			AddProp( props, "Overwrite", true );
			AddProp( props, "FilterName", format );
			if( extraProps != null )
				props.AddRange( extraProps );

			var url = "file:///" + path.Replace( "\\", "/" );
			( ( XStorable )_spreadsheetDocument ).storeAsURL( url, props.ToArray() );
		}

		public override void FormatCell(int row, int column)
		{
			// Plain Excel mode skips all fills; otherwise only cells in TermColumns get the fill
			// colour, with the row tested before it is shifted to 0-based.
			if (!ApplicationSettings.Instance.PlainExcelMode && TermColumns.Contains(column) && row > 0)
			{
				// excel is 1 based, libre is 0 based
				row--;
				column--;
				XPropertySet cells = (XPropertySet)((XCellRange)_worksheet).getCellRangeByPosition(column, row, column, row);
				cells.setPropertyValue("CellBackColor", new Any(12632256));
			}
		}

		public override void FormatHeader()
		{
			// The header spans row 0 from column 0 to the last used column, which getUsedRange
			// finds.
			CellRangeAddress usedRange = this.getUsedRange();
			XPropertySet set = (XPropertySet)((XCellRange)_worksheet).getCellRangeByPosition(0, 0, usedRange.EndColumn, 0);
			set.setPropertyValue("CharWeight", new Any(150d));
			set.setPropertyValue("CellBackColor", new Any(13434828));
		}

		public override void AutoAdjustColumnWidth()
		{
			CellRangeAddress usedRange = this.getUsedRange();
			XCellRange _xCellRange = ((XCellRange)_worksheet).getCellRangeByPosition(0, 0, usedRange.EndColumn, 0);
			XColumnRowRange columnRowRange = (XColumnRowRange)_xCellRange;
			XTableColumns columns = (XTableColumns)columnRowRange.getColumns();
			XPropertySet rows = (XPropertySet)columnRowRange.getRows();
			uno.Any h = rows.getPropertyValue("Height");
			// The first row grows by half, so a height of 452 becomes 678.
			int num = (int)(((int)h.Value) * 1.5);
			rows.setPropertyValue("Height", new Any(num));

			XPropertySet columnsProps = (XPropertySet)_xCellRange;
			columnsProps.setPropertyValue("VertJustify", new Any((int)CellVertJustify2.CENTER));

			XPropertySet columnsWidthProps = (XPropertySet)columns;
			// Optimal width is first set for every column of the header range. The loop then reads
			// each resulting width, adds 10% and caps the result at 15000, so 4000 becomes 4400
			// and 14000 becomes 15000.
			columnsWidthProps.setPropertyValue("OptimalWidth", new Any(true));
			int max = 15000;
			for (int i = 0; i <= usedRange.EndColumn; i++)
			{
				XPropertySet columnProp;
				columns = ((XColumnRowRange)((XCellRange)_worksheet).getCellRangeByPosition(i, 0, i, 0)).getColumns();
				columnProp = (XPropertySet)columns;
				int width = (int)columnProp.getPropertyValue("Width").Value;
				// add a little padding
				width = (int)(width * 1.1);
				if( width > max )
					width = max;
				columnProp.setPropertyValue("Width", new Any(width));
			}
			if (ApplicationSettings.Instance.CollapseExcelFields)
				GroupColumns();
		}

		protected override void GroupColumn( int first, int last )
		{
			// The address spans columns first to last in row 0 and is grouped as columns.
			CellRangeAddress range = new CellRangeAddress( ( short )0, first, 0, last, 0 );
			var outline = ( XSheetOutline )_worksheet;
			outline.group( range, TableOrientation.COLUMNS );
			// Collapses the new group at once, so its columns start hidden.
			outline.hideDetail( range );
		}

		#endregion Public Methods

		#region Support methods

		private void AddProp( List<PropertyValue> props, string name, object value )
		{
			var prop = new PropertyValue();
			prop.Name = name;

			// Only bool and string values are wrapped in an Any; a value of any other type throws.
			if( value is bool )
				prop.Value = new Any( ( bool )value );
			else if( value is string )
				prop.Value = new Any( (string)value );
			else
				throw new Exception( "wrong prop type" );

			props.Add( prop );
		}

		private CellRangeAddress getUsedRange()
		{
			// The cursor moves to the start of the used area and then extends to its end, so its
			// address covers every filled cell.
			XUsedAreaCursor cursor = ( XUsedAreaCursor )_worksheet.createCursor();
			cursor.gotoStartOfUsedArea( false );
			cursor.gotoEndOfUsedArea( true );

			return ( ( XCellRangeAddressable )cursor ).getRangeAddress();
		}

		#endregion // Support methods
	}
}
