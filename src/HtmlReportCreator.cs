using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Plugin.SEM.HTMLReportCreator.Properties;
using Plugin.SEM.HtmlReportCreator.Datastructure;

namespace Plugin.SEM.HtmlReportCreator
{
    /// <summary>
    /// This class is used to create a basic HTML report (like an HTML form) from a construction of HtmlReport,
    /// HtmlSection and HtmlText objects.
    /// </summary>
    public static class HtmlReportCreator
    {
        private const string CssFileName = "style.css";
        private const string LogoFileName = "Brimerel-Scientific-Single-Line-Light.png";

        /// <summary>
        /// Writes the stylesheet and logo into an auxiliary directory, then the HTML file. With
        /// createSubDirectory the directory is named after the file, e.g. "C:\out\run1.html" gives
        /// "C:\out\run1\style.css"; otherwise the files sit beside the HTML. Existing files are
        /// overwritten.
        /// </summary>
        public static void CreateReport(HtmlReport report, string filePath, bool createSubDirectory = true)
        {
            var outputDirectory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!Directory.Exists(outputDirectory))
                Directory.CreateDirectory(outputDirectory);

            // Empty when no subdirectory is used, so the stylesheet link in the head becomes just
            // "style.css", relative to the HTML file.
            var subDirectoryName = createSubDirectory ? Path.GetFileNameWithoutExtension(filePath) : string.Empty;
            var auxiliaryDirectory = createSubDirectory ? Path.Combine(outputDirectory, subDirectoryName) : outputDirectory;
            if (!Directory.Exists(auxiliaryDirectory))
                Directory.CreateDirectory(auxiliaryDirectory);

            // Store CSS within output directory.
            var cssContent = Resources.cssStyle;
            File.WriteAllText(Path.Combine(auxiliaryDirectory, CssFileName), cssContent);

            // Store image within output directory.
            using (var logo = Resources.Brimerel_Scientific_Single_Line_Light)
                logo.Save(Path.Combine(auxiliaryDirectory, LogoFileName));

            // Create the structure of the web page.
            var htmlDocument = new XDocument(
                new XDocumentType("html", null, null, null),
                new XElement("html", new XAttribute("lang", "en-US"))
            );
            // The root is the element created just above, so the null-conditional adds below
            // always run.
            var html = htmlDocument.Root;
            html?.Add(GenerateHtmlHeadElement(report.ProjectName, subDirectoryName));
            // Header, body content and footer are emitted in this order. GenerateBody copies
            // images into the auxiliary directory, so that directory must already exist here.
            html?.Add(new XElement("body",
                GenerateHeader(report.ReportHeading),
                report.GenerateBody(auxiliaryDirectory),
                GenerateFooter()
            ));

            // No XML declaration, so the output starts with the doctype. UTF-8 matches the charset
            // meta tag written in the head.
            var xmlWriterSettings = new XmlWriterSettings
            {
                Async = false,
                CloseOutput = true,
                IndentChars = "  ",
                Encoding = Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = true
            };
            // Save it to the output file.
            using var xmlWriter = XmlWriter.Create(filePath, xmlWriterSettings);
            // The writer is disposed at method exit, and CloseOutput makes that close the file.
            htmlDocument.Save(xmlWriter);
        }

        /// <summary>
        /// Builds a sample report covering relative widths, CSS classes, horizontal layout and row
        /// breaks.
        /// </summary>
        public static void CreateTestReport(string htmlReportPath)
        {
            // ------------- Testing strange section layout
            var section1li1 = new HtmlSection(cssClass: "darker", relativeWidth: 1); // Setting CSS class and relative width.
            var section1li2 = new HtmlSection // Setting title, CSS class and relative width.
            (
                title: "Right Section",
                cssClass: "lighter", // Set the CSS class to something else.
                relativeWidth: 2 // Twice the size of the left section.
            );
            var section2 = new HtmlSection
            (
                layout: HtmlSectionInnerLayout.Horizontal // Set the inner layout to be horizontal.
            );
            section2.AddElement(new HtmlSection(title: "Subsection 1")); // Add a section, which contains a title.
            section2.AddElement(new HtmlSection(layout: null, cssClass: "lighter")); // Add a section, which has the CSS class "lighter".
            section2.AddElement(new HtmlSection(title: "Subsection 3", layout: null, // Add a section, which contains a title
                cssClass: "darker") // and has the CSS class "darker".
            );
            section2.AddElement(new HtmlSection(layout: null, relativeWidth: 2)); // Add a section, which as twice the size of the last.
            section2.AddElement(new HtmlSectionRowBreak()); // Create a row-break next.
            section2.AddElement(new HtmlSection(title: "Subsection 5", layout: null, relativeWidth: 3)); // Add a section.
            section2.AddElement(new HtmlSection(layout: null, cssClass: "lighter", relativeWidth: 2)); // Add a section, which has two thirds
                                                                                 // of the size of the last.
            section2.AddElement(new HtmlSection(title: "Subsection 7", layout: null, cssClass: "darker", relativeWidth: 3));
            // No relativeWidth is given here, so this explicit style attribute does not collide
            // with the generated "flex-grow" style. Adding a second "style" attribute to one
            // element throws.
            section2.AddElement(new HtmlSection(layout: null, attributes: new XAttribute("style", "font-size: 100%;")));
            // -------------

            var report = new HtmlReport("Sample project", "Volumescope | SAMPLE Project Preview");
            report.AddElement(section1li1);
            report.AddElement(section1li2);
            report.AddElement(new HtmlSectionRowBreak());
            report.AddElement(section2);

            CreateReport(report, htmlReportPath);
        }

        private static XElement GenerateHtmlHeadElement(string projectName, string subDirectoryName)
        {
            return new XElement("head",
                new XElement("meta", null, new XAttribute("charset", "UTF-8")),
                new XElement("meta", null, new XAttribute("http-equiv", "X-UA-Compatible"), new XAttribute("content", "IE=edge")),
                new XElement("meta", null, new XAttribute("name", "viewport"), new XAttribute("content", "width=device-width, initial-scale=1.0")),
                new XElement("title", projectName),
                new XElement("link", null, new XAttribute("rel", "stylesheet"), new XAttribute("href", Path.Combine(subDirectoryName, CssFileName)))
            );
        }

        private static XElement GenerateHeader(string heading)
        {
            // The empty string gives the logo div an explicit end tag instead of a self-closing
            // "<div/>", which HTML parsers do not treat as closed.
            return new XElement("header", 
                new XAttribute("id", "header"),
                new XElement("div", 
                    "",
                        new XAttribute("id", "logo")),
                heading); 
        }

        private static XElement GenerateFooter()
        {
            // The year is taken from the date the report is generated.
            return new XElement("footer",
                $"© {DateTime.Today.Year} Brimerel Fisher Scientific Inc. All rights reserved. All trademarks are the property of Brimerel Fisher Scientific and its subsidiaries unless otherwise specified.");
        }
    }
}
