// Stand-in for mshtml (Microsoft HTML Object Library, Internet Explorer's document object model):
// the document, element, collection, form, frame and window types with only the members that the
// driver calls, over a page parsed by HtmlAgilityPack. As in IE: `all` is every element in
// document order, tagName is upper case, a table's rows sit in an implied TBODY, a drop box always
// has a selected option, a click on a link follows its href, a click on a submit button (or
// form.submit()) posts or gets the form, and a click on a file input opens the "Choose File to
// Upload" dialog.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElementCollection : IEnumerable
    {
        object item(object oName, object oIndex);
    }

    public interface IHTMLElement
    {
        string tagName { get; }
        string id { get; }
        string innerHTML { get; }
        string outerHTML { get; }
        string innerText { get; }
        string outerText { get; set; }
        object children { get; }
        object all { get; }
        IHTMLElement parentElement { get; }
        object document { get; }
        void click();
    }

    public interface HTMLInputElement : IHTMLElement
    {
        string value { get; set; }
        void focus();
        void setActive();
        void clearAttributes();
    }

    public interface IHTMLFormElement
    {
        void submit();
    }

    public interface IHTMLElement3
    {
        bool FireEvent(string sEventName, ref object oEventObject);
    }

    public interface HTMLSelectElement : IHTMLElement
    {
    }

    public interface HTMLFrameBase
    {
    }

    public interface IHTMLSpanElement
    {
    }

    public interface IHTMLAnchorElement
    {
        string href { get; }
    }

    public interface IHTMLWindow2
    {
        object execScript(string sCode, string sLanguage);
    }

    public interface HTMLWindow2 : IHTMLWindow2
    {
    }

    public interface IHTMLDocument2
    {
        IHTMLElementCollection all { get; }
        IHTMLElement body { get; }
        IHTMLElement activeElement { get; }
        string title { get; }
        object Script { get; }
        IHTMLWindow2 parentWindow { get; }
        object open(string sUrl, object oName, object oFeatures, object oReplace);
        bool execCommand(string sCommand, bool bShowUi, object oValue);
    }

    public interface IHTMLDocument3
    {
        IHTMLElement getElementById(string sId);
        IHTMLElementCollection getElementsByTagName(string sTagName);
    }

    public interface IHTMLDocument4
    {
        object CreateEventObject(ref object oEventObject);
        bool FireEvent(string sEventName, ref object oEventObject);
    }

    public interface HTMLDocument : IHTMLDocument2, IHTMLDocument3, IHTMLDocument4
    {
    }

    internal class HTMLElementCollection : IHTMLElementCollection
    {
        private readonly List<IeElement> alElements;

        internal HTMLElementCollection(List<IeElement> alElementList)
        {
            alElements = alElementList;
        }

        // item(position) or item(name or id, index among the matches); an index that is not a
        // number finds nothing.
        public object item(object oName, object oIndex)
        {
            if (oName is int)
                return (GetAt(alElements, (int)oName));

            if ((oIndex != null) && !(oIndex is int))
                return (null);
            int iIndex = (oIndex == null) ? 0 : (int)oIndex;

            string sName = Convert.ToString(oName);
            List<IeElement> alMatches = alElements.FindAll(delegate (IeElement ieElement)
            {
                return (sName.Equals(ieElement.GetAttribute("id"), StringComparison.OrdinalIgnoreCase)
                    || sName.Equals(ieElement.GetAttribute("name"), StringComparison.OrdinalIgnoreCase));
            });

            // With no index, several matches give only the first here. IE gives a collection of
            // all of them.
            return (GetAt(alMatches, iIndex));
        }

        private static IeElement GetAt(List<IeElement> alList, int iIndex)
        {
            return (((iIndex >= 0) && (iIndex < alList.Count)) ? alList[iIndex] : null);
        }

        public IEnumerator GetEnumerator()
        {
            return (alElements.GetEnumerator());
        }
    }

    public class HTMLDocumentClass : HTMLDocument
    {
        internal readonly IeWindow ieWindow;
        internal readonly Uri uriDocument;
        internal IeElement ieActive;
        private HtmlAgilityPack.HtmlDocument hapDocument;
        private readonly string sFixedTitle;
        private readonly Dictionary<HtmlNode, IeElement> dElements = new Dictionary<HtmlNode, IeElement>();

        internal HTMLDocumentClass(IeWindow ieOwnerWindow, string sUrl, string sHtml, string sTitle)
        {
            ieWindow = ieOwnerWindow;
            uriDocument = new Uri(sUrl);
            sFixedTitle = sTitle;
            Parse(sHtml);
        }

        private void Parse(string sHtml)
        {
            dElements.Clear();
            ieActive = null;
            hapDocument = new HtmlAgilityPack.HtmlDocument();
            hapDocument.LoadHtml(sHtml);

            foreach (HtmlNode hnTable in new List<HtmlNode>(hapDocument.DocumentNode.Descendants("table")))
                AddImpliedTableBody(hnTable);

            foreach (HtmlNode hnSelect in hapDocument.DocumentNode.Descendants("select"))
                if (hnSelect.Attributes["multiple"] == null)
                    HTMLSelectElementClass.SelectFirstIfNone(hnSelect);

            // Frames load their pages at once, as part of this page.
            foreach (IeElement ieElement in GetElements(hapDocument.DocumentNode, null))
            {
                HTMLFrameElementClass htmlFrame = ieElement as HTMLFrameElementClass;
                if (htmlFrame != null)
                    htmlFrame.Load();
            }
        }

        private static void AddImpliedTableBody(HtmlNode hnTable)
        {
            List<HtmlNode> alRows = new List<HtmlNode>();
            foreach (HtmlNode hnChild in hnTable.ChildNodes)
                if (hnChild.Name == "tr")
                    alRows.Add(hnChild);

            if (alRows.Count == 0)
                return;

            HtmlNode hnBody = hnTable.OwnerDocument.CreateElement("tbody");
            hnTable.InsertBefore(hnBody, alRows[0]);
            foreach (HtmlNode hnRow in alRows)
            {
                hnTable.RemoveChild(hnRow);
                hnBody.AppendChild(hnRow);
            }
        }

        internal IeElement Wrap(HtmlNode hnNode)
        {
            IeElement ieElement;
            lock (dElements)
            {
                if (!dElements.TryGetValue(hnNode, out ieElement))
                {
                    switch (hnNode.Name)
                    {
                        case "input": ieElement = new HTMLInputElementClass(this, hnNode); break;
                        case "form": ieElement = new HTMLFormElementClass(this, hnNode); break;
                        case "select": ieElement = new HTMLSelectElementClass(this, hnNode); break;
                        case "frame":
                        case "iframe": ieElement = new HTMLFrameElementClass(this, hnNode); break;
                        case "span": ieElement = new HTMLSpanElementClass(this, hnNode); break;
                        case "a": ieElement = new HTMLAnchorElementClass(this, hnNode); break;
                        default: ieElement = new IeElement(this, hnNode); break;
                    }
                    dElements[hnNode] = ieElement;
                }
            }
            return (ieElement);
        }

        // The elements under hnRoot in document order (all of them, or those of one tag).
        internal List<IeElement> GetElements(HtmlNode hnRoot, string sTagName)
        {
            List<IeElement> alElements = new List<IeElement>();
            foreach (HtmlNode hnNode in hnRoot.Descendants())
            {
                if ((hnNode.NodeType == HtmlNodeType.Element) && ((sTagName == null) || (hnNode.Name == sTagName)))
                    alElements.Add(Wrap(hnNode));
            }
            return (alElements);
        }

        private HtmlNode FindFirst(string sTagName)
        {
            foreach (HtmlNode hnNode in hapDocument.DocumentNode.Descendants(sTagName))
                return (hnNode);
            return (null);
        }

        public IHTMLElementCollection all
        {
            get { return (new HTMLElementCollection(GetElements(hapDocument.DocumentNode, null))); }
        }

        public IHTMLElement body
        {
            get
            {
                HtmlNode hnBody = FindFirst("body") ?? FindFirst("frameset") ?? FindFirst("html");
                return ((hnBody == null) ? null : Wrap(hnBody));
            }
        }

        public IHTMLElement activeElement
        {
            get { return (ieActive ?? body); }
        }

        public string title
        {
            get
            {
                if (sFixedTitle != null)
                    return (sFixedTitle);
                HtmlNode hnTitle = FindFirst("title");
                return ((hnTitle == null) ? "" : IeText.GetInnerText(hnTitle).Trim());
            }
        }

        public object Script
        {
            get { return (ieWindow); }
        }

        public IHTMLWindow2 parentWindow
        {
            get { return (ieWindow); }
        }

        // document.open() empties the page for writing; it does not navigate.
        public object open(string sUrl, object oName, object oFeatures, object oReplace)
        {
            Parse("<html><head></head><body></body></html>");
            return (this);
        }

        public bool execCommand(string sCommand, bool bShowUi, object oValue)
        {
            // Every command is ignored and reported as failed here. IE carries out the commands it
            // supports and returns true for them.
            return (false);
        }

        public IHTMLElement getElementById(string sId)
        {
            foreach (HtmlNode hnNode in hapDocument.DocumentNode.Descendants())
            {
                if ((hnNode.NodeType == HtmlNodeType.Element) && (sId == IeElement.GetAttribute(hnNode, "id")))
                    return (Wrap(hnNode));
            }
            return (null);
        }

        public IHTMLElementCollection getElementsByTagName(string sTagName)
        {
            string sTag = sTagName.ToLowerInvariant();
            return (new HTMLElementCollection(GetElements(hapDocument.DocumentNode, (sTag == "*") ? null : sTag)));
        }

        public object CreateEventObject(ref object oEventObject)
        {
            // The argument is ignored and a bare object comes back. IE gives an event object with
            // the event's properties.
            return (new object());
        }

        // No script engine, so no handler runs.
        public bool FireEvent(string sEventName, ref object oEventObject)
        {
            return (false);
        }
    }

    public class IeElement : IHTMLElement
    {
        internal readonly HTMLDocumentClass htmlDocument;
        internal readonly HtmlNode hnNode;

        internal IeElement(HTMLDocumentClass htmlOwnerDocument, HtmlNode hnElementNode)
        {
            htmlDocument = htmlOwnerDocument;
            hnNode = hnElementNode;
        }

        internal static string GetAttribute(HtmlNode hnElement, string sName)
        {
            HtmlAttribute haAttribute = hnElement.Attributes[sName];
            return ((haAttribute == null) ? "" : HtmlEntity.DeEntitize(haAttribute.Value ?? ""));
        }

        internal string GetAttribute(string sName)
        {
            return (GetAttribute(hnNode, sName));
        }

        internal void SetAttribute(string sName, string sValue)
        {
            hnNode.SetAttributeValue(sName, WebUtility.HtmlEncode(sValue));
        }

        public string tagName
        {
            get { return (hnNode.Name.ToUpperInvariant()); }
        }

        public string id
        {
            get { return (GetAttribute("id")); }
        }

        public string innerHTML
        {
            get { return (hnNode.InnerHtml); }
        }

        public string outerHTML
        {
            get { return (hnNode.OuterHtml); }
        }

        public string innerText
        {
            get { return (IeText.GetInnerText(hnNode)); }
        }

        // Setting outerText replaces the element by that text; "" removes it.
        public string outerText
        {
            get { return (IeText.GetInnerText(hnNode)); }
            set
            {
                HtmlNode hnParent = hnNode.ParentNode;
                if (hnParent == null)
                    return;

                if (string.IsNullOrEmpty(value))
                    hnParent.RemoveChild(hnNode);
                else
                    hnParent.ReplaceChild(hnNode.OwnerDocument.CreateTextNode(WebUtility.HtmlEncode(value)), hnNode);

                if (hnParent.Name == "select")
                    HTMLSelectElementClass.SelectFirstIfNone(hnParent);
            }
        }

        public object children
        {
            get
            {
                List<IeElement> alChildren = new List<IeElement>();
                foreach (HtmlNode hnChild in hnNode.ChildNodes)
                    if (hnChild.NodeType == HtmlNodeType.Element)
                        alChildren.Add(htmlDocument.Wrap(hnChild));
                return (new HTMLElementCollection(alChildren));
            }
        }

        public object all
        {
            get { return (new HTMLElementCollection(htmlDocument.GetElements(hnNode, null))); }
        }

        public IHTMLElement parentElement
        {
            get
            {
                HtmlNode hnParent = hnNode.ParentNode;
                return (((hnParent == null) || (hnParent.NodeType != HtmlNodeType.Element)) ? null : htmlDocument.Wrap(hnParent));
            }
        }

        public object document
        {
            get { return (htmlDocument); }
        }

        // A click goes up to the nearest link or button around the element.
        public virtual void click()
        {
            for (HtmlNode hnAround = hnNode; (hnAround != null) && (hnAround.NodeType == HtmlNodeType.Element); hnAround = hnAround.ParentNode)
            {
                if ((hnAround.Name == "a") && (hnAround.Attributes["href"] != null))
                {
                    ((HTMLAnchorElementClass)htmlDocument.Wrap(hnAround)).Follow();
                    return;
                }

                if (hnAround.Name == "button")
                {
                    string sType = GetAttribute(hnAround, "type").ToLowerInvariant();
                    HTMLFormElementClass htmlForm = FindForm(hnAround);
                    if (((sType.Length == 0) || (sType == "submit")) && (htmlForm != null))
                        htmlForm.Submit(htmlDocument.Wrap(hnAround));
                    return;
                }
            }
        }

        internal HTMLFormElementClass FindForm(HtmlNode hnControl)
        {
            for (HtmlNode hnAround = hnControl.ParentNode; hnAround != null; hnAround = hnAround.ParentNode)
            {
                if (hnAround.Name == "form")
                    return ((HTMLFormElementClass)htmlDocument.Wrap(hnAround));
            }
            return (null);
        }

        // The window that a link or form with this target attribute loads into.
        internal IeWindow GetTargetWindow(string sTarget)
        {
            string sTargetName = sTarget.ToLowerInvariant();
            // _blank loads into the top window here. IE opens a new window for it.
            if ((sTargetName == "_top") || (sTargetName == "_blank"))
                return (htmlDocument.ieWindow.Top);
            if ((sTargetName == "_parent") && (htmlDocument.ieWindow.ieParent != null))
                return (htmlDocument.ieWindow.ieParent);
            return (htmlDocument.ieWindow);
        }

        internal string Resolve(string sHref)
        {
            Uri uriResolved;
            return (Uri.TryCreate(htmlDocument.uriDocument, sHref.Trim(), out uriResolved) ? uriResolved.AbsoluteUri : null);
        }
    }

    internal class HTMLInputElementClass : IeElement, HTMLInputElement
    {
        // An input's type is fixed once it is made, even if clearAttributes takes the attribute.
        internal readonly string sType;

        internal HTMLInputElementClass(HTMLDocumentClass htmlOwnerDocument, HtmlNode hnElementNode)
            : base(htmlOwnerDocument, hnElementNode)
        {
            sType = GetAttribute("type").ToLowerInvariant();
            if (sType.Length == 0)
                sType = "text";
        }

        public string value
        {
            get { return (GetAttribute("value")); }
            set { SetAttribute("value", value ?? ""); }
        }

        internal bool bChecked
        {
            get { return (hnNode.Attributes["checked"] != null); }
            set
            {
                if (value)
                    SetAttribute("checked", "checked");
                else
                    hnNode.Attributes.Remove("checked");
            }
        }

        public void focus()
        {
            htmlDocument.ieActive = this;
        }

        public void setActive()
        {
            htmlDocument.ieActive = this;
        }

        // Every attribute but the id goes.
        public void clearAttributes()
        {
            string sId = id;
            hnNode.Attributes.RemoveAll();
            if (sId.Length > 0)
                SetAttribute("id", sId);
        }

        public override void click()
        {
            HTMLFormElementClass htmlForm = FindForm(hnNode);

            // A reset button does nothing here. In IE it puts the form's controls back to their
            // initial values.
            switch (sType)
            {
                case "submit":
                case "image":
                    if (htmlForm != null)
                        htmlForm.Submit(this);
                    break;

                case "checkbox":
                    bChecked = !bChecked;
                    break;

                case "radio":
                    if (htmlForm != null)
                    {
                        foreach (IeElement ieControl in htmlDocument.GetElements(htmlForm.hnNode, "input"))
                        {
                            HTMLInputElementClass htmlRadio = (HTMLInputElementClass)ieControl;
                            if ((htmlRadio.sType == "radio") && (htmlRadio.GetAttribute("name") == GetAttribute("name")))
                                htmlRadio.bChecked = false;
                        }
                    }
                    bChecked = true;
                    break;

                case "file":
                    string sFileName = UploadDialog.ChooseFile();
                    if (sFileName != null)
                        value = sFileName;
                    break;
            }
        }
    }

    public class HTMLFormElementClass : IeElement, IHTMLFormElement
    {
        internal HTMLFormElementClass(HTMLDocumentClass htmlOwnerDocument, HtmlNode hnElementNode)
            : base(htmlOwnerDocument, hnElementNode)
        {
        }

        public void submit()
        {
            Submit(null);
        }

        // Posts or gets the form's controls; ieSubmitter is the button clicked, if any.
        internal void Submit(IeElement ieSubmitter)
        {
            List<string[]> alFields = new List<string[]>();     // name, value, file path or null
            bool bMultipart = GetAttribute("enctype").ToLowerInvariant() == "multipart/form-data";

            foreach (IeElement ieControl in htmlDocument.GetElements(hnNode, null))
            {
                HtmlNode hnControl = ieControl.hnNode;
                string sName = ieControl.GetAttribute("name");
                if ((sName.Length == 0) || (hnControl.Attributes["disabled"] != null))
                    continue;

                HTMLInputElementClass htmlInput = ieControl as HTMLInputElementClass;
                if (htmlInput != null)
                {
                    switch (htmlInput.sType)
                    {
                        case "submit":
                            if (htmlInput == ieSubmitter)
                                alFields.Add(new string[] { sName, htmlInput.value, null });
                            break;
                        case "image":
                            if (htmlInput == ieSubmitter)
                            {
                                alFields.Add(new string[] { sName + ".x", "0", null });
                                alFields.Add(new string[] { sName + ".y", "0", null });
                            }
                            break;
                        case "button":
                        case "reset":
                            break;
                        case "checkbox":
                        case "radio":
                            if (htmlInput.bChecked)
                                alFields.Add(new string[] { sName, (htmlInput.value.Length > 0) ? htmlInput.value : "on", null });
                            break;
                        case "file":
                            alFields.Add(new string[] { sName, "", htmlInput.value });
                            if (htmlInput.value.Length > 0)
                                bMultipart = true;
                            break;
                        default:
                            alFields.Add(new string[] { sName, htmlInput.value, null });
                            break;
                    }
                }
                else if (hnControl.Name == "select")
                {
                    foreach (HtmlNode hnOption in hnControl.Descendants("option"))
                        if (hnOption.Attributes["selected"] != null)
                            alFields.Add(new string[] { sName, HTMLSelectElementClass.GetOptionValue(hnOption), null });
                }
                else if (hnControl.Name == "textarea")
                    alFields.Add(new string[] { sName, HtmlEntity.DeEntitize(hnControl.InnerText), null });
                else if ((hnControl.Name == "button") && (ieControl == ieSubmitter))
                    alFields.Add(new string[] { sName, ieControl.GetAttribute("value"), null });
            }

            string sAction = Resolve(GetAttribute("action")) ?? htmlDocument.uriDocument.AbsoluteUri;
            IeWindow ieTarget = GetTargetWindow(GetAttribute("target"));

            if (GetAttribute("method").ToLowerInvariant() != "post")
            {
                string sQuery = Encoding.ASCII.GetString(UrlEncode(alFields));
                ieTarget.Navigate(new Uri(sAction).GetLeftPart(UriPartial.Path) + "?" + sQuery, "GET", null, null);
            }
            else if (bMultipart)
            {
                string sBoundary = "---------------------------7d" + DateTime.Now.Ticks.ToString("x");
                ieTarget.Navigate(sAction, "POST", MultipartEncode(alFields, sBoundary), "multipart/form-data; boundary=" + sBoundary);
            }
            else
                ieTarget.Navigate(sAction, "POST", UrlEncode(alFields), "application/x-www-form-urlencoded");
        }

        private static byte[] UrlEncode(List<string[]> alFields)
        {
            StringBuilder sbBody = new StringBuilder();
            foreach (string[] asField in alFields)
            {
                if (sbBody.Length > 0)
                    sbBody.Append('&');
                string sValue = (asField[2] == null) ? asField[1] : Path.GetFileName(asField[2].Replace('\\', '/'));
                sbBody.Append(WebUtility.UrlEncode(asField[0]) + "=" + WebUtility.UrlEncode(sValue));
            }
            return (Encoding.ASCII.GetBytes(sbBody.ToString()));
        }

        // A file field carries the file's name and contents.
        private static byte[] MultipartEncode(List<string[]> alFields, string sBoundary)
        {
            MemoryStream msBody = new MemoryStream();
            foreach (string[] asField in alFields)
            {
                string sHead = "--" + sBoundary + "\r\nContent-Disposition: form-data; name=\"" + asField[0] + "\"";
                byte[] abContent;

                if (asField[2] == null)
                {
                    sHead += "\r\n\r\n";
                    abContent = Encoding.UTF8.GetBytes(asField[1]);
                }
                else
                {
                    sHead += "; filename=\"" + Path.GetFileName(asField[2].Replace('\\', '/')) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                    abContent = ((asField[2].Length > 0) && File.Exists(asField[2])) ? File.ReadAllBytes(asField[2]) : new byte[0];
                }

                byte[] abHead = Encoding.UTF8.GetBytes(sHead);
                msBody.Write(abHead, 0, abHead.Length);
                msBody.Write(abContent, 0, abContent.Length);
                msBody.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
            }

            byte[] abEnd = Encoding.ASCII.GetBytes("--" + sBoundary + "--\r\n");
            msBody.Write(abEnd, 0, abEnd.Length);
            return (msBody.ToArray());
        }
    }

    internal class HTMLSelectElementClass : IeElement, HTMLSelectElement, IHTMLElement3
    {
        internal HTMLSelectElementClass(HTMLDocumentClass htmlOwnerDocument, HtmlNode hnElementNode)
            : base(htmlOwnerDocument, hnElementNode)
        {
        }

        // No script engine, so no handler runs.
        public bool FireEvent(string sEventName, ref object oEventObject)
        {
            return (false);
        }

        // A drop box with no selected option shows (and selects) its first one.
        internal static void SelectFirstIfNone(HtmlNode hnSelect)
        {
            HtmlNode hnFirst = null;
            foreach (HtmlNode hnOption in hnSelect.Descendants("option"))
            {
                if (hnOption.Attributes["selected"] != null)
                    return;
                if (hnFirst == null)
                    hnFirst = hnOption;
            }

            if (hnFirst != null)
                hnFirst.SetAttributeValue("selected", "selected");
        }

        internal static string GetOptionValue(HtmlNode hnOption)
        {
            return ((hnOption.Attributes["value"] != null) ? GetAttribute(hnOption, "value") : IeText.GetInnerText(hnOption).Trim());
        }
    }

    // A FRAME or IFRAME: its own window, loaded from its src.
    internal class HTMLFrameElementClass : IeElement, HTMLFrameBase, SHDocVw.IWebBrowser2
    {
        private readonly IeWindow ieFrameWindow;

        internal HTMLFrameElementClass(HTMLDocumentClass htmlOwnerDocument, HtmlNode hnElementNode)
            : base(htmlOwnerDocument, hnElementNode)
        {
            ieFrameWindow = new IeWindow(htmlOwnerDocument.ieWindow);
        }

        internal void Load()
        {
            string sSource = Resolve(GetAttribute("src"));
            if ((ieFrameWindow.iDepth > 5) || (sSource == null) || (GetAttribute("src").Length == 0))
                sSource = "about:blank";
            ieFrameWindow.Navigate(sSource, "GET", null, null);
        }

        public object Document
        {
            get { return (ieFrameWindow.Document); }
        }

        public string LocationName
        {
            get { return (ieFrameWindow.LocationName); }
        }

        public string LocationURL
        {
            get { return (ieFrameWindow.LocationURL); }
        }

        public void Quit()
        {
        }
    }

    internal class HTMLSpanElementClass : IeElement, IHTMLSpanElement
    {
        internal HTMLSpanElementClass(HTMLDocumentClass htmlOwnerDocument, HtmlNode hnElementNode)
            : base(htmlOwnerDocument, hnElementNode)
        {
        }
    }

    internal class HTMLAnchorElementClass : IeElement, IHTMLAnchorElement
    {
        internal HTMLAnchorElementClass(HTMLDocumentClass htmlOwnerDocument, HtmlNode hnElementNode)
            : base(htmlOwnerDocument, hnElementNode)
        {
        }

        public string href
        {
            get { return (Resolve(GetAttribute("href")) ?? ""); }
        }

        // A javascript: link runs nothing, and a link to a place on the page stays on it.
        internal void Follow()
        {
            string sHref = GetAttribute("href").Trim();
            if ((sHref.Length == 0) || sHref.StartsWith("#") || sHref.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                return;

            string sUrl = Resolve(sHref);
            if (sUrl != null)
                GetTargetWindow(GetAttribute("target")).Navigate(sUrl, "GET", null, null);
        }
    }

    // innerText as IE renders it: blanks collapsed (kept in PRE), block elements on their own
    // lines, table cells apart by tabs, no script, style or head.
    internal class IeText
    {
        private static readonly string[] asBlockTags = { "address", "blockquote", "body", "center", "dd", "div", "dl", "dt",
            "fieldset", "form", "frameset", "h1", "h2", "h3", "h4", "h5", "h6", "hr", "html", "legend", "li", "ol", "option",
            "p", "pre", "table", "tbody", "tfoot", "thead", "tr", "ul", "caption" };
        private static readonly string[] asHiddenTags = { "script", "style", "head", "title", "noscript", "input" };
        private static readonly char[] acBlanks = { ' ', '\t', '\r', '\n', '\f' };
        private static readonly string[] asSeparators = { "", " ", "\t", "\r\n" };

        private readonly StringBuilder sbText = new StringBuilder();
        private string sPending = "";

        internal static string GetInnerText(HtmlNode hnElement)
        {
            bool bPre = false;
            for (HtmlNode hnAround = hnElement; hnAround != null; hnAround = hnAround.ParentNode)
                bPre = bPre || (hnAround.Name == "pre") || (hnAround.Name == "textarea");

            IeText ieText = new IeText();
            foreach (HtmlNode hnChild in hnElement.ChildNodes)
                ieText.Add(hnChild, bPre);
            return (ieText.sbText.ToString());
        }

        // A separator is written only between two pieces of text; a line break outranks a tab,
        // and a tab a blank.
        private void Separate(string sSeparator)
        {
            if (Rank(sSeparator) > Rank(sPending))
                sPending = sSeparator;
        }

        private static int Rank(string sSeparator)
        {
            return (Array.IndexOf(asSeparators, sSeparator));
        }

        private void Write(string sText)
        {
            if (sText.Length == 0)
                return;
            if (sbText.Length > 0)
                sbText.Append(sPending);
            sPending = "";
            sbText.Append(sText);
        }

        private void Add(HtmlNode hnNode, bool bPre)
        {
            if (hnNode.NodeType == HtmlNodeType.Text)
            {
                string sText = HtmlEntity.DeEntitize(((HtmlTextNode)hnNode).Text);
                if (bPre)
                {
                    Write(sText);
                    return;
                }

                if ((sText.Length > 0) && (Array.IndexOf(acBlanks, sText[0]) >= 0))
                    Separate(" ");
                string[] asWords = sText.Split(acBlanks, StringSplitOptions.RemoveEmptyEntries);
                for (int iWord = 0; iWord < asWords.Length; iWord++)
                {
                    if (iWord > 0)
                        Separate(" ");
                    Write(asWords[iWord]);
                }
                if ((sText.Length > 0) && (Array.IndexOf(acBlanks, sText[sText.Length - 1]) >= 0))
                    Separate(" ");
                return;
            }

            if ((hnNode.NodeType != HtmlNodeType.Element) || (Array.IndexOf(asHiddenTags, hnNode.Name) >= 0))
                return;

            if (hnNode.Name == "br")
            {
                sbText.Append("\r\n");
                sPending = "";
                return;
            }

            bool bBlock = Array.IndexOf(asBlockTags, hnNode.Name) >= 0;
            if (bBlock)
                Separate("\r\n");

            bool bChildPre = bPre || (hnNode.Name == "pre") || (hnNode.Name == "textarea");
            foreach (HtmlNode hnChild in hnNode.ChildNodes)
                Add(hnChild, bChildPre);

            if (bBlock)
                Separate("\r\n");
            else if ((hnNode.Name == "td") || (hnNode.Name == "th"))
                Separate("\t");
        }
    }
}
