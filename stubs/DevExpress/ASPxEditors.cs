// Stand-in for the DevExpress ASP.NET controls (not available here): only the members these pages call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxClasses
{
	public class CallbackEventArgsBase : EventArgs
	{
		public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
		public string Parameter { get; }
	}
}

namespace DevExpress.Web.ASPxEditors
{
	public class ListEditItem
	{
		public ListEditItem() { }
		public ListEditItem(string text) : this(text, text) { }
		public ListEditItem(string text, object value) { Text = text; Value = value; }
		public string Text { get; set; }
		public object Value { get; set; }
	}

	public class ASPxComboBox : DataBoundControl, IPostBackDataHandler, ICallbackEventHandler
	{
		object pending;
		bool isPending, byText;

		public List<ListEditItem> Items { get; } = new List<ListEditItem>();
		public string TextField { get; set; }
		public string ValueField { get; set; }
		public string ClientInstanceName { get; set; }
		public bool AutoPostBack { get; set; }
		public bool AppendDataBoundItems { get; set; }
		public event EventHandler SelectedIndexChanged;
		public event EventHandler<CallbackEventArgsBase> Callback;

		public bool ClientEnabled { get { return (bool?)ViewState["CE"] ?? true; } set { ViewState["CE"] = value; } }
		int Index { get { return (int?)ViewState["SI"] ?? -1; } set { ViewState["SI"] = value; } }
		public ListEditItem SelectedItem { get { return Index >= 0 && Index < Items.Count ? Items[Index] : null; } }

		public object Value
		{
			get { return isPending ? (byText ? null : pending) : SelectedItem == null ? null : SelectedItem.Value; }
			set { Select(value, false); }
		}

		public string Text
		{
			get { return isPending ? (byText ? (string)pending : "") : SelectedItem == null ? "" : SelectedItem.Text; }
			set { Select(value, true); }
		}

		void Select(object value, bool text)
		{
			pending = value;
			byText = text;
			isPending = IsBoundUsingDataSourceID && Items.Count == 0;
			if (!isPending) Index = Items.FindIndex(i => Convert.ToString(text ? i.Text : i.Value) == Convert.ToString(value));
		}

		protected override void PerformDataBinding(IEnumerable data)
		{
			if (!AppendDataBoundItems) Items.Clear();
			Index = -1;
			foreach (object row in data ?? new object[0])
			{
				string text = Convert.ToString(string.IsNullOrEmpty(TextField) ? row : DataBinder.GetPropertyValue(row, TextField));
				Items.Add(new ListEditItem(text, string.IsNullOrEmpty(ValueField) ? text : DataBinder.GetPropertyValue(row, ValueField)));
			}
			if (isPending) Select(pending, byText);
		}

		protected override void OnDataSourceViewChanged(object sender, EventArgs e) { }

		string ItemsJson()
		{
			var list = new List<object> { Index };
			foreach (ListEditItem item in Items) { list.Add(item.Text); list.Add(Convert.ToString(item.Value)); }
			return new JavaScriptSerializer().Serialize(list);
		}

		void LoadItems(string json)
		{
			if (json == null) return;
			var list = (object[])new JavaScriptSerializer().DeserializeObject(json);
			Items.Clear();
			for (int i = 1; i < list.Length; i += 2) Items.Add(new ListEditItem((string)list[i], string.Intern((string)list[i + 1])));
		}

		protected override object SaveViewState()
		{
			ViewState["I"] = ItemsJson();
			return base.SaveViewState();
		}

		protected override void LoadViewState(object state)
		{
			base.LoadViewState(state);
			LoadItems((string)ViewState["I"]);
		}

		bool IPostBackDataHandler.LoadPostData(string key, NameValueCollection post)
		{
			string old = Convert.ToString(Value), value = post[key + "$V"];
			LoadItems(post[key + "$I"]);
			if (ClientEnabled) Index = Items.FindIndex(i => Convert.ToString(i.Value) == value);
			return Convert.ToString(Value) != old;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() { SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }
		void ICallbackEventHandler.RaiseCallbackEvent(string argument) { Callback?.Invoke(this, new CallbackEventArgsBase(argument)); }

		string ICallbackEventHandler.GetCallbackResult() { return ItemsJson(); }

		/// <summary>
		/// The combo renders as a native HTML select element with a hidden input and script beside
		/// it, unlike the DevExpress combo box, which renders its own input and drop-down list
		/// markup.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.RegisterRequiresPostBack(this);
		}

		protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute("name", UniqueID + "$V");
			if (!ClientEnabled) writer.AddAttribute("disabled", "disabled");
			if (AutoPostBack) Attributes["onchange"] += ";" + Page.ClientScript.GetPostBackEventReference(this, "");
			base.AddAttributesToRender(writer);
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			for (int i = 0; i < Items.Count; i++)
				writer.Write("<option value=\"{0}\"{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(Convert.ToString(Items[i].Value)),
					i == Index ? " selected=\"selected\"" : "", HttpUtility.HtmlEncode(Items[i].Text));
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
			writer.Write("<input type=\"hidden\" name=\"{1}$I\" value=\"{2}\" /><script>(function() {{\n" +
				"var s = document.getElementById('{0}'), h = s.nextSibling;\n" +
				"function load(r) {{ var a = JSON.parse(h.value = r); s.options.length = 0;\n" +
				"\tfor (var i = 1; i < a.length; i += 2) s.options.add(new Option(a[i], a[i + 1])); s.selectedIndex = a[0]; }}\n" +
				"s.selectedIndex = {3};\n" +
				"s.GetValue = function() {{ return s.selectedIndex < 0 ? null : s.value; }};\n" +
				"s.PerformCallback = function(a) {{ setTimeout(function() {{ {4}; }}); }};\n" +
				"window['{5}'] = s; }})();</script>", ClientID, UniqueID, HttpUtility.HtmlAttributeEncode(ItemsJson()), Index,
				Page.ClientScript.GetCallbackEventReference(this, "a", "load", "null"), ClientInstanceName ?? ClientID);
		}
	}

	public class ASPxDateEdit : TextBox
	{
		public string EditFormatString { get { return (string)ViewState["EF"] ?? "d"; } set { ViewState["EF"] = value; } }

		public object Value
		{
			get { DateTime date; return DateTime.TryParseExact(Text, EditFormatString, null, 0, out date) ? (object)date : null; }
			set { Text = value == null ? "" : Convert.ToDateTime(value).ToString(EditFormatString); }
		}
	}
}
