/*
 * Unit tests for how single report elements render to XML. Each test builds an element and calls
 * GenerateSelf with a fresh temporary "report" folder as its output directory, then checks names,
 * attributes and values of the result. Each fixture instance gets its own GUID-named parent
 * folder, which Dispose deletes with everything inside it. The nested Sample class supplies
 * properties that cover display names, null values, a throwing getter and filter conflicts for the
 * data grid tests.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.SEM.HtmlReportCreator.Datastructure;
using Xunit;

namespace Plugin.SEM.HtmlReportCreator.Tests
{
    public class ElementTests : IDisposable
    {
        /// <summary>
        /// The field holds the inner "report" folder; its parent is where tests put source files
        /// that must lie outside the folder the elements write into.
        /// </summary>
        private readonly string directory = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "HtmlReportCreatorTests-" + Guid.NewGuid(), "report")).FullName;

        /// <summary>
        /// Deleting the parent recursively removes the report folder and any source files written
        /// beside it.
        /// </summary>
        public void Dispose() => Directory.Delete(Path.GetDirectoryName(directory), true);

        /// <summary>
        /// The cast assumes an XElement; HtmlText with null attributes renders an XText, so that
        /// test casts by itself.
        /// </summary>
        private XElement Generate(IHtmlElement element) => (XElement)element.GenerateSelf(directory);

        private class Sample
        {
            [DisplayName("Voltage [kV]")]
            public int Voltage => 5;
            /// <summary>
            /// The empty display name is expected to fall back to the property name, giving
            /// "Detector" in the grid.
            /// </summary>
            [DisplayName("")]
            public string Detector => "SE";
            public string Missing => null;
            /// <summary>
            /// The getter throws on every read; the grid is expected to skip the property rather
            /// than fail.
            /// </summary>
            public string Broken => throw new InvalidOperationException();
            public string Both => "both";
        }

        [Fact]
        public void SectionRendersTitleLayoutClassWidthAttributesAndChildren()
        {
            // Positional arguments are title, layout, cssClass, relativeWidth and attributes; the
            // class is expected to join the layout name and cssClass ("horizontal lighter"), and
            // width 3 to become "flex-grow: 3;".
            var section = new HtmlSection("Title", HtmlSectionInnerLayout.Horizontal, "lighter", 3, new XAttribute("id", "s1"));
            section.AddElement(new HtmlSection(title: "Child", layout: HtmlSectionInnerLayout.Vertical));
            section.AddElement(new HtmlSectionRowBreak());

            var result = Generate(section);

            Assert.Equal("Title", result.Element("header").Value);
            Assert.Equal("horizontal lighter", (string)result.Attribute("class"));
            Assert.Equal("flex-grow: 3;", (string)result.Attribute("style"));
            Assert.Equal("s1", (string)result.Attribute("id"));
            // Skip(1) drops the header; the vertical child with no cssClass is expected to get no
            // class attribute at all.
            var children = result.Elements().Skip(1).ToList();
            Assert.Equal("Child", children[0].Element("header").Value);
            Assert.Null(children[0].Attribute("class"));
            Assert.Equal("div", children[1].Name.LocalName);
            Assert.Equal("flex-break", (string)children[1].Attribute("class"));
        }

        [Fact]
        public void SectionThrowsOnDuplicateClassOrStyleAttribute()
        {
            // The section sets class from cssClass and style from relativeWidth itself, so a
            // caller attribute with the same name is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() =>
                Generate(new HtmlSection(cssClass: "lighter", attributes: new XAttribute("class", "x"))));
            Assert.Throws<InvalidOperationException>(() =>
                Generate(new HtmlSection(relativeWidth: 1, attributes: new XAttribute("style", "x"))));
        }

        [Fact]
        public void DataGridFromInitializerRendersRowsSeparatorsAndTexts()
        {
            var grid = new HtmlDataGrid("Checks", new XAttribute("id", "g1"))
            {
                { "Voltage", "5 kV" },
                HtmlDataGrid.Separator,
                { "Calibration", HtmlText.Succeeded },
                { ",", "not data" }
            };

            var result = Generate(grid);

            Assert.Equal("Checks", result.Element("header").Value);
            Assert.Equal("g1", (string)result.Attribute("id"));
            // Each row is reduced to its td cells: index 0 holds the name, index 1 the value.
            var rows = result.Element("table").Elements("tr").Select(r => r.Elements("td").ToList()).ToList();
            Assert.Equal(new[] { "Voltage", "5 kV" }, rows[0].Select(c => c.Value));
            Assert.Equal("attr-name", (string)rows[0][0].Attribute("class"));
            Assert.Equal("attr-value", (string)rows[0][1].Attribute("class"));
            foreach (var separator in new[] { rows[1], rows[3] })
            {
                Assert.Equal(new[] { "", "" }, separator.Select(c => c.Value));
                Assert.Equal("attr-value separator", (string)separator[1].Attribute("class"));
            }
            // An HtmlText value stays a span inside the value cell instead of becoming plain text.
            Assert.Equal("succeeded", (string)rows[2][1].Element("span").Attribute("class"));
        }

        [Fact]
        public void DataGridFromObjectUsesDisplayNamesAndFiltersAndSkipsFailingProperties()
        {
            var all = Generate(new HtmlDataGrid(new Sample()));
            var filtered = Generate(new HtmlDataGrid(new Sample(), includeFilter: new[] { "Voltage", "Both" },
                excludeFilter: new[] { "Both" }));

            // Cells alternate name and value, so the even indexes are the names.
            string[] Names(XElement grid) => grid.Descendants("td").Where((c, i) => i % 2 == 0).Select(c => c.Value).ToArray();
            // Missing (null) and Broken (throws) are expected to be left out, so only three of the
            // five properties appear.
            Assert.Equal(new[] { "Voltage [kV]", "Detector", "Both" }, Names(all));
            Assert.Equal("5", all.Descendants("td").ElementAt(1).Value);
            // Both is in the include and the exclude filter; exclude is expected to win, leaving
            // only Voltage.
            Assert.Equal(new[] { "Voltage [kV]" }, Names(filtered));
        }

        [Fact]
        public void TextRendersPlainAttributedComposedAndStandardTexts()
        {
            // The constructor with null attributes yields bare text, while the one-argument one
            // below still wraps the text in a span.
            Assert.Equal("plain", ((XText)new HtmlText("plain", null).GenerateSelf(directory)).Value);
            Assert.Equal("<span>bare</span>", Generate(new HtmlText("bare")).ToString());
            Assert.Equal("<span class=\"c\">styled</span>", Generate(new HtmlText("styled", new XAttribute("class", "c"))).ToString());
            // The + operators nest from the left: "a" + b makes a span of two spans, and + "c"
            // wraps that in one more; DisableFormatting keeps indentation out of the comparison.
            Assert.Equal("<span><span><span>a</span><span>b</span></span><span>c</span></span>",
                Generate("a" + new HtmlText("b") + "c").ToString(SaveOptions.DisableFormatting));
            Assert.Equal("<span class=\"not-available\">N/A</span>", Generate(HtmlText.NA).ToString());
            Assert.Equal("<span class=\"succeeded\">succeeded</span>", Generate(HtmlText.Succeeded).ToString());
            Assert.Equal("<span class=\"failed\">failed</span>", Generate(HtmlText.Failed).ToString());
        }

        [Fact]
        public void ImageIsCopiedAndLinkedByRelativePathOrLeftOutWhenMissing()
        {
            var source = Path.Combine(Path.GetDirectoryName(directory), "scan.png");
            // The source lies in the parent folder, outside the report folder, so a copy into the
            // report folder is what the first assertion checks.
            File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
            var section = new HtmlSection();
            section.AddElement(new HtmlImage(source, true, new XAttribute("id", "i1")));
            section.AddElement(new HtmlImage(source, false));
            section.AddElement(new HtmlImage(Path.Combine(directory, "missing.png")));

            var figures = Generate(section).Elements("figure").ToList();

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(directory, "scan.png")));
            // Three images go in and two figures are expected, since the one with a nonexistent
            // file is left out.
            Assert.Equal(2, figures.Count);
            var relative = Path.Combine("report", "scan.png");
            // With true, href and src are expected as "report/scan.png", relative to the report
            // folder's parent; with false, the src below is just the file name.
            Assert.Equal(relative, (string)figures[0].Element("a").Attribute("href"));
            Assert.Equal(relative, (string)figures[0].Element("a").Element("img").Attribute("src"));
            Assert.Equal("i1", (string)figures[0].Attribute("id"));
            Assert.Equal("scan.png", (string)figures[1].Element("a").Element("img").Attribute("src"));
        }

        [Fact]
        public void LinkRendersAddressAndName()
        {
            // Caller attributes are expected after href, in the order they were given.
            Assert.Equal("<a href=\"https://example.com/\" id=\"l1\">Example</a>",
                Generate(new HtmlLink("https://example.com/", "Example", new XAttribute("id", "l1"))).ToString());
        }
    }
}
