using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Plugin.SEM.HtmlReportCreator.Datastructure
{
    /// <summary>
    /// Every element renders itself into an XNode. The argument is the auxiliary directory, which
    /// must already exist because images are copied into it. The result may be null; LINQ to XML
    /// ignores a null added as content.
    /// </summary>
    public interface IHtmlElement
    {
        XNode GenerateSelf(string auxiliaryDirectoryName);
    }

    /// <summary>
    /// A section, which can contain other sections or text elements. The representation within an HTML file is a
    /// "section"-element, usually containing a "header"-element as a title. This gets populated with its appropriate content.
    /// </summary>
    public class HtmlSection : IHtmlElement
    {
        private readonly string title;
        private readonly HtmlSectionInnerLayout? layout;
        private readonly string cssClass;
        /// <summary>
        /// Unsigned, so the generated flex-grow value is never negative.
        /// </summary>
        private readonly uint? relativeWidth;
        private readonly List<IHtmlElement> content;
        private readonly XAttribute[] attributes;

        /// <summary>
        /// A null layout adds no layout class. The default Vertical adds none either, because only
        /// Horizontal emits one.
        /// </summary>
        public HtmlSection(string title = null,
            HtmlSectionInnerLayout? layout = HtmlSectionInnerLayout.Vertical,
            string cssClass = null, uint? relativeWidth = null,
            params XAttribute[] attributes)
        {
            this.title = title;
            this.layout = layout;
            this.cssClass = cssClass;
            this.relativeWidth = relativeWidth;
            content = new List<IHtmlElement>();
            this.attributes = attributes;
        }

        /// <summary>
        /// Attributes passed in are added last. Passing "class" together with cssClass or layout,
        /// or "style" together with relativeWidth, adds a duplicate attribute, which throws.
        /// </summary>
        public XNode GenerateSelf(string auxiliaryDirectoryName)
        {
            // The empty content forces an explicit end tag even when the section has no title or
            // children.
            var section = new XElement("section", "");
            // Add title if it exists.
            if (!string.IsNullOrEmpty(title))
                section.Add(new XElement("header", title));
            // Set layout, if it is specified.
            if (layout.HasValue)
                switch (layout)
                {
                    case HtmlSectionInnerLayout.Horizontal:
                        section.Add(new XAttribute("class", "horizontal"));
                        break;
                    case HtmlSectionInnerLayout.Vertical:
                    default:
                        break; // This is the default.
                }
            // Append CSS class, if it exists.
            if (!string.IsNullOrEmpty(cssClass))
            {
                // Merges with the layout class, e.g. Horizontal plus "lighter" gives
                // class="horizontal lighter".
                var classAttribute = section.Attribute("class");
                if (classAttribute != null)
                    classAttribute.Value += " " + cssClass;
                else
                    section.Add(new XAttribute("class", cssClass));
            }
            // Set relative width of the section, if set.
            if (relativeWidth.HasValue)
                section.Add(new XAttribute("style", $"flex-grow: {relativeWidth};"));
            // Add content to the section.
            foreach (var element in content)
                section.Add(element.GenerateSelf(auxiliaryDirectoryName));
            // Add attributes to the section.
            if (attributes != null)
                foreach (var attribute in attributes)
                    section.Add(attribute);

            return section;
        }

        /// <summary>
        /// Children render in the order they were added.
        /// </summary>
        public void AddElement(IHtmlElement element) => content.Add(element);
    }

    /// <summary>
    /// Inside a HTML document, a block is created, pretty much like horizontal line.
    /// </summary>
    public class HtmlSectionRowBreak : IHtmlElement
    {
        public XNode GenerateSelf(string auxiliaryDirectoryName)
        {
            return new XElement("div", "", new XAttribute("class", "flex-break"));
        }
    }

    /// <summary>
    /// A data grid which holds string identifiers, which are used to structure the data grid, and string objects,
    /// which are used to fill it. The resulting HTML representation is a table with two columns and headers as
    /// separators.
    /// </summary>
    public class HtmlDataGrid : IHtmlElement, IEnumerable
    {
        /// <summary>
        /// Any row whose key equals "," is drawn as a separator, including a real data row with
        /// that key.
        /// </summary>
        private static readonly string SeparatorString = ",";
        /// <summary>
        /// A separator object, which leads to a horizontal division within the data grid.
        /// </summary>
        public static readonly KeyValuePair<string, object> Separator = new(SeparatorString, SeparatorString);

        private readonly List<KeyValuePair<string, object>> dataList;
        private readonly string title;
        private readonly XAttribute[] attributes;

        public HtmlDataGrid(string title = null, params XAttribute[] attributes)
        {
            dataList = new List<KeyValuePair<string, object>>();
            this.title = title;
            this.attributes = attributes;
        }

        /// <summary>
        /// The properties are read once here, so later changes to dataObject do not show in the
        /// grid. This constructor leaves attributes null.
        /// </summary>
        public HtmlDataGrid(object dataObject, string title = null,
            string[] includeFilter = null, string[] excludeFilter = null)
        {
            dataList = ObjectToList(dataObject, includeFilter, excludeFilter);
            this.title = title;
        }

        public XNode GenerateSelf(string auxiliaryDirectoryName)
        {
            var dataElement = new XElement("div");
            // Add title if it exists.
            if (!string.IsNullOrEmpty(title))
                dataElement.Add(new XElement("header", title));

            // Add grid lines.
            var table = new XElement("table", new XAttribute("class", "attributes"));
            foreach (var line in dataList)
            {
                var lineName = line.Key;
                // Nested elements, such as HtmlText.Succeeded, render as markup. Any other value
                // is added as content, which LINQ to XML writes out as text.
                var lineValue = line.Value is IHtmlElement element
                    ? element.GenerateSelf(auxiliaryDirectoryName)
                    : line.Value;
                var attrCssClass = "attr-name";
                var valCssClass = "attr-value";
                // Set styling for separator.
                if (lineName == SeparatorString)
                {
                    lineName = string.Empty;
                    lineValue = string.Empty;
                    attrCssClass += " separator";
                    valCssClass += " separator";
                }

                table.Add(new XElement("tr",
                    new XElement("td", lineName, new XAttribute("class", attrCssClass)),
                    new XElement("td", lineValue, new XAttribute("class", valCssClass))
                ));
            }
            dataElement.Add(table);
            // Add further attributes.
            if (attributes != null)
                foreach (var attribute in attributes)
                    dataElement.Add(attribute);

            return dataElement;
        }

        /// <summary>
        /// Together with IEnumerable, this Add lets the grid be filled with a collection
        /// initializer, e.g. { { "Voltage", "5 kV" }, HtmlDataGrid.Separator }.
        /// </summary>
        public void Add(string key, object value) => dataList.Add(new KeyValuePair<string, object>(key, value));
        public void Add(KeyValuePair<string, object> keyValuePair) => dataList.Add(keyValuePair);

        public IEnumerator GetEnumerator() => dataList.GetEnumerator();

        // Returns a list of name/value pairs taken from the public properties of the <code>dataObject</code>.
        // The properties can be restricted by an include filter and an exclude filter of property names.
        private static List<KeyValuePair<string, object>> ObjectToList(object dataObject, string[] includeFilter,
            string[] excludeFilter)
        {
            var dataList = new List<KeyValuePair<string, object>>();

            // The include filter is applied first, then the exclude filter, so a name in both
            // lists is excluded. Filters match the CLR property name, not the display name.
            var properties = dataObject.GetType().GetProperties();
            // Filter by included properties.
            if (includeFilter != null && includeFilter.Length > 0)
                properties = properties.Where(p => includeFilter.Contains(p.Name)).ToArray();
            // Filter by excluded properties.
            if (excludeFilter != null && excludeFilter.Length > 0)
                properties = properties.Where(p => !excludeFilter.Contains(p.Name)).ToArray();

            foreach (var property in properties)
            {
                // A property whose value is null fails in ToString with a NullReferenceException
                // and is skipped. A getter that throws surfaces as a TargetInvocationException and
                // is skipped too.
                try
                {
                    // Get property name.
                    var propertyName = property.Name;
                    // If there is a specified display name, notate it instead of the property name.
                    var displayNameAttribute = (DisplayNameAttribute)property
                        .GetCustomAttributes(typeof(DisplayNameAttribute), true)
                        .SingleOrDefault();
                    // An empty display name falls back to the property name.
                    if (displayNameAttribute != null)
                    {
                        var displayName = displayNameAttribute.DisplayName;
                        if (displayName != string.Empty)
                            propertyName = displayName;
                    }

                    // Get (string-ified) property value.
                    var propertyValue = property.GetValue(dataObject).ToString();

                    dataList.Add(new KeyValuePair<string, object>(propertyName, propertyValue));
                }
                catch (NullReferenceException)
                {
                    // Ignore and skip property in report.
                }
                catch (TargetInvocationException)
                {
                    // Ignore and skip property in report.
                }
            }

            return dataList;
        }
    }

    /// <summary>
    /// Contains a text and appropriate HTML attributes. Add one or more "HtmlText"-objects using the "+"-operator and a text,
    /// or multiple objects using the "+"-operator. The resulting HTML representation is a simple text, wrapped from a
    /// "span"-element.
    /// </summary>
    public class HtmlText : IHtmlElement
    {
        private readonly string text;
        private readonly HtmlText[] htmlTexts;
        private readonly XAttribute[] attributes;

        public HtmlText(string text, params XAttribute[] attributes)
        {
            this.text = text;
            this.attributes = attributes;
        }

        public HtmlText(params HtmlText[] htmlTexts)
        {
            this.htmlTexts = htmlTexts;
        }

        /// <summary>
        /// Composite objects carry no text of their own, so their span only wraps the children.
        /// Operators nest, e.g. a + b + c becomes span(span(a, b), c). A params constructor called
        /// without attributes gets an empty array, not null, so it yields an attribute-less span. A
        /// bare text node results only when null is passed explicitly.
        /// </summary>
        public XNode GenerateSelf(string auxiliaryDirectoryName)
        {
            // If configured to form a collection, create a formed container and wrap the HtmlText
            // elements inside of it.
            if (htmlTexts != null)
            {
                var compositeText = new XElement("span", text);
                foreach (var htmlText in htmlTexts)
                    compositeText.Add(htmlText.GenerateSelf(auxiliaryDirectoryName));
                return compositeText;
            }

            // Default case: Raw text without attributes.
            if (attributes == null)
                return new XText(text);

            // Enhanced case: Wrap text with "span"-element containing arbitrary attributes.
            var enhancedText = new XElement("span", text);
            foreach (var attribute in attributes)
            {
                enhancedText.Add(attribute);
            }

            return enhancedText;
        }

        /// <summary>
        /// Each operator wraps both operands in a new composite; plain strings become
        /// attribute-less HtmlText.
        /// </summary>
        public static HtmlText operator +(HtmlText t1, HtmlText t2) => new(t1, t2);
        public static HtmlText operator +(HtmlText t1, string s2) => new(t1, new HtmlText(s2));
        public static HtmlText operator +(string s1, HtmlText t2) => new(new HtmlText(s1), t2);

        /// N/A (not available) text.
        public static HtmlText NA = new("N/A", new XAttribute("class", "not-available"));

        /// succeeded text.
        public static HtmlText Succeeded = new("succeeded", new XAttribute("class", "succeeded"));

        /// failed text.
        public static HtmlText Failed = new("failed", new XAttribute("class", "failed"));
    }

    /// <summary>
    /// Holds the path of an image, which gets copied into the report's auxiliary directory. The resulting HTML
    /// representation is a link to the image, wrapping the image itself.
    /// </summary>
    public class HtmlImage : IHtmlElement
    {
        private readonly XAttribute[] attributes;
        private readonly string imageSourcePath;
        private readonly bool isInSubdirectory;

        public HtmlImage(string imageSourcePath, bool isInSubdirectory = true, params XAttribute[] attributes)
        {
            this.isInSubdirectory = isInSubdirectory;
            this.imageSourcePath = imageSourcePath;
            this.attributes = attributes;
        }

        /// <summary>
        /// A missing source file yields null, so the image is silently omitted from its parent.
        /// </summary>
        public XNode GenerateSelf(string auxiliaryDirectoryName)
        {
            // If the source file doesn't exist return null.
            if (!File.Exists(imageSourcePath))
                return null;
            // Copy the file to the report's auxiliary subdirectory.
            var filename = Path.GetFileName(imageSourcePath);
            // Images are flattened by file name, so two sources with the same name overwrite each
            // other in the auxiliary directory.
            var absoluteImageDestinationPath = Path.Combine(auxiliaryDirectoryName, filename);
            File.Copy(imageSourcePath, absoluteImageDestinationPath, true);

            // With isInSubdirectory the path is relative to the HTML file, e.g. "run1\scan.png".
            // Otherwise it is the bare file name, which matches the layout used when CreateReport
            // is called without a subdirectory.
            var imageDestinationPath =
                Path.Combine(isInSubdirectory ? (new DirectoryInfo(auxiliaryDirectoryName).Name) : string.Empty,
                    filename);
            var figure = new XElement("figure",
                new XElement("a", new XAttribute("href", imageDestinationPath),
                    new XElement("img", new XAttribute("src", imageDestinationPath))));

            if (attributes != null)
                foreach (var attribute in attributes)
                    figure.Add(attribute);

            return figure;
        }
    }

    /// <summary>
    /// Holds an address and a name for an HTML-link. The representation within an HTML file is a "a"-element
    /// containing the name and the "href"-attribute target with the address.
    /// </summary>
    public class HtmlLink : IHtmlElement
    {
        private readonly string address;
        private readonly string name;
        private readonly XAttribute[] attributes;

        public HtmlLink(string address, string name = null, params XAttribute[] attributes)
        {
            this.address = address;
            this.name = name;
            this.attributes = attributes;
        }

        public XNode GenerateSelf(string auxiliaryDirectoryName)
        {
            // A null name gives an empty link text.
            var link = new XElement("a", name, new XAttribute("href", address));
            if (attributes != null)
                foreach (var attribute in attributes)
                    link.Add(attribute);

            return link;
        }
    }

    /// <summary>
    /// A HTML-report, containing sections and text elements inside a container structure. Additionally contains a
    /// project name to be displayed in the name tag of HTML documents as well as a report heading displayed as a header.
    /// </summary>
    public class HtmlReport
    {
        private readonly List<IHtmlElement> content;

        public readonly string ProjectName;

        public readonly string ReportHeading;

        public HtmlReport(string projectName, string reportHeading)
        {
            ProjectName = projectName;
            ReportHeading = reportHeading;
            content = new List<IHtmlElement>();
        }

        public void AddElement(IHtmlElement element) => content.Add(element);

        /// <summary>
        /// Elements are rendered in insertion order. Rendering can copy image files as a side
        /// effect.
        /// </summary>
        public XNode[] GenerateBody(string auxiliaryDirectoryName)
        {
            var numberOfElements = content.Count;
            var body = new XNode[numberOfElements];
            for (var i = 0; i < numberOfElements; i++)
                body[i] = content.ElementAt(i).GenerateSelf(auxiliaryDirectoryName);
            return body;
        }
    }

    /// <summary>
    /// Horizontal maps to the "horizontal" CSS class; Vertical emits no class.
    /// </summary>
    public enum HtmlSectionInnerLayout
    {
        Horizontal,
        Vertical
    }
}
