// Stand-in for the DevExpress ASP.NET controls (not available here): only the members these pages call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using NPOI.HSSF.UserModel;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace DevExpress.Web.ASPxGridView
{
	public class ASPxGridViewCustomCallbackEventArgs : EventArgs
	{
		public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
		public string Parameters { get; }
	}

	public class ASPxGridViewSettings
	{
		StateBag state;
		internal ASPxGridViewSettings(StateBag state) { this.state = state; }
		public bool ShowFilterRow { get { return state["SFR"] != null && (bool)state["SFR"]; } set { state["SFR"] = value; } }
	}

	public class ASPxGridView : GridView, IPostBackEventHandler
	{
		public ASPxGridView() { AutoGenerateColumns = false; ShowHeaderWhenEmpty = true; Settings = new ASPxGridViewSettings(ViewState); }

		public ASPxGridViewSettings Settings { get; }
		public string ClientInstanceName { get; set; }
		public event EventHandler<ASPxGridViewCustomCallbackEventArgs> CustomCallback;

		public string FilterExpression
		{
			get { return (string)ViewState["FE"] ?? ""; }
			set { ViewState["FE"] = value; RequiresDataBinding = true; }
		}

		IEnumerable Filter(IEnumerable data)
		{
			var view = data as DataView;
			// Only data that arrives as a DataView is filtered, through its RowFilter; any other
			// data source is shown unfiltered, unlike DevExpress, which filters whatever data the
			// grid is bound to.
			if (view != null) view.RowFilter = FilterExpression;
			return data;
		}

		protected override void PerformDataBinding(IEnumerable data) { base.PerformDataBinding(Filter(data)); }

		internal IEnumerable SelectRows()
		{
			IEnumerable rows = null;
			GetData().Select(CreateDataSourceSelectArguments(), data => rows = data);
			return Filter(rows);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!Page.IsPostBack || !Settings.ShowFilterRow) return;
			var texts = new string[Columns.Count];
			var terms = new List<string>();
			for (int i = 0; i < texts.Length; i++)
				if (!string.IsNullOrEmpty(texts[i] = Page.Request.Form[UniqueID + "$F" + i]))
					terms.Add("[" + ((BoundField)Columns[i]).DataField + "] LIKE '%" + Regex.Replace(texts[i], @"[\[\]*%]", "[$0]").Replace("'", "''") + "%'");
			ViewState["FT"] = texts;
			if (string.Join(" AND ", terms) != FilterExpression) FilterExpression = string.Join(" AND ", terms);
		}

		void IPostBackEventHandler.RaisePostBackEvent(string argument)
		{
			if (argument.Contains("$")) { Page.ClientScript.ValidateEvent(UniqueID, argument); RaisePostBackEvent(argument); }
			else if (argument != "")
				CustomCallback?.Invoke(this, new ASPxGridViewCustomCallbackEventArgs(argument));
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (Settings.ShowFilterRow && HeaderRow != null)
			{
				var texts = (string[])ViewState["FT"];
				var row = new GridViewRow(-1, -1, DataControlRowType.Separator, DataControlRowState.Normal);
				for (int i = 0; i < Columns.Count; i++)
					if (Columns[i].Visible)
						row.Cells.Add(new TableCell { Text = Columns[i] is BoundField ? string.Format("<input name=\"{0}$F{1}\" value=\"{2}\" onchange=\"__doPostBack('{0}','')\" />",
							UniqueID, i, HttpUtility.HtmlAttributeEncode(FilterExpression == "" || texts == null ? "" : texts[i])) : "" });
				var table = (Table)HeaderRow.Parent;
				table.Rows.AddAt(table.Rows.GetRowIndex(HeaderRow) + 1, row);
			}
			base.Render(writer);
			Page.ClientScript.GetPostBackEventReference(this, "");
			// PerformCallback here posts the whole page back, so CustomCallback runs in a full
			// postback, unlike DevExpress, where it runs in a callback that refreshes only the
			// grid.
			writer.Write("<script>window['{0}'] = {{ PerformCallback: function(a) {{ __doPostBack('{1}', a); }} }};</script>", ClientInstanceName ?? ClientID, UniqueID);
		}
	}
}

namespace DevExpress.Web.ASPxGridView.Export
{
	public class ASPxGridViewExporter : Control
	{
		public string GridViewID { get; set; }

		void Write(string extension, string contentType, Func<List<string[]>, byte[]> format)
		{
			var grid = (ASPxGridView)NamingContainer.FindControl(GridViewID);
			var fields = grid.Columns.OfType<BoundField>().Where(f => f.Visible).ToArray();
			var rows = new List<string[]> { fields.Select(f => f.HeaderText).ToArray() };
			foreach (object item in grid.SelectRows())
				rows.Add(fields.Select(f => string.Format(f.DataFormatString == "" ? "{0}" : f.DataFormatString, DataBinder.GetPropertyValue(item, f.DataField))).ToArray());
			byte[] data = format(rows);
			var response = Page.Response;
			response.Clear();
			response.ContentType = contentType;
			response.AddHeader("Content-Disposition", "attachment; filename=" + grid.ID + "." + extension);
			response.BinaryWrite(data);
			response.End();
		}

		public void WritePdfToResponse()
		{
			Write("pdf", "application/pdf", rows =>
			{
				var pdf = new PdfDocumentBuilder();
				var font = pdf.AddStandard14Font(Standard14Font.Helvetica);
				PdfPageBuilder page = null;
				for (int i = 0; i < rows.Count; i++)
				{
					if (i % 40 == 0) page = pdf.AddPage(PageSize.A4, false);
					// Each row is written as one plain text line with its cells joined by bars, 40
					// lines to a page, and characters outside printable ASCII become '?', unlike
					// DevExpress, which lays the grid out as a table.
					page.AddText(Regex.Replace(string.Join("  |  ", rows[i]), "[^ -~]", "?"), 9, new PdfPoint(30, 555 - 13 * (i % 40)), font);
				}
				return pdf.Build();
			});
		}

		public void WriteXlsToResponse()
		{
			Write("xls", "application/vnd.ms-excel", rows =>
			{
				var book = new HSSFWorkbook();
				var sheet = book.CreateSheet("Sheet1");
				for (int i = 0; i < rows.Count; i++)
					for (int j = 0; j < rows[i].Length; j++)
						(sheet.GetRow(i) ?? sheet.CreateRow(i)).CreateCell(j).SetCellValue(rows[i][j]);
				var stream = new MemoryStream();
				book.Write(stream);
				return stream.ToArray();
			});
		}

		public void WriteRtfToResponse()
		{
			Write("rtf", "application/rtf", rows =>
			{
				var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\fs18" + "\r\n");
				foreach (string[] row in rows)
				{
					foreach (char c in string.Join("\t", row))
						rtf.Append(c == '\t' ? @"\tab " : "\\{}".IndexOf(c) >= 0 ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString());
					rtf.Append("\\par\r\n");
				}
				return Encoding.ASCII.GetBytes(rtf + "}");
			});
		}

		public void WriteCsvToResponse()
		{
			Write("csv", "text/csv", rows => Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(string.Concat(rows.Select(row => string.Join(",",
				row.Select(s => s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"")) + "\r\n")))).ToArray());
		}
	}
}
