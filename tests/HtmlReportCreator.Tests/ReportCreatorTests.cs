/*
 * Integration tests that write complete HTML reports to disk and read them back with XDocument.
 * Each instance picks a unique temporary path but does not create it, so CreateReport is expected
 * to create missing folders, and Dispose removes the path only if something was written. The tests
 * check where the stylesheet and logo land with and without a subfolder, how head and body are
 * built, and the layout of the built-in sample report.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.SEM.HtmlReportCreator.Datastructure;
using Xunit;

namespace Plugin.SEM.HtmlReportCreator.Tests
{
    public class ReportCreatorTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), "HtmlReportCreatorTests-" + Guid.NewGuid());

        public void Dispose()
        {
            // A test that fails before writing leaves no folder, and Directory.Delete would throw
            // on a missing one.
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        [Fact]
        public void CreateReportWritesHtmlStylesheetAndLogoIntoTheReportFolder()
        {
            var report = new HtmlReport("Project A", "Heading A");
            report.AddElement(new HtmlLink("https://example.com/", "first"));
            report.AddElement(new HtmlSection(title: "second"));
            var htmlPath = Path.Combine(directory, "run1.html");

            HtmlReportCreator.CreateReport(report, htmlPath);

            // In the default mode the extra files go into a folder named after the HTML file
            // without its extension, next to it.
            var auxiliaryDirectory = Path.Combine(directory, "run1");
            // The bare "style.css" resolves against the test's current directory, so the copy must
            // match the stylesheet found there.
            Assert.Equal(File.ReadAllText("style.css"), File.ReadAllText(Path.Combine(auxiliaryDirectory, "style.css")));
            var logo = File.ReadAllBytes(Path.Combine(auxiliaryDirectory, "Brimerel-Scientific-Single-Line-Light.png"));
            // Only the four leading bytes, the PNG signature, are compared, so the test does not
            // depend on the logo image itself.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, logo.Take(4));
            var html = XDocument.Load(htmlPath).Root;
            Assert.Equal("Project A", html.Element("head").Element("title").Value);
            // The stylesheet link is expected to be relative to the HTML file, "run1/style.css",
            // not an absolute path.
            Assert.Equal(Path.Combine("run1", "style.css"), (string)html.Element("head").Element("link").Attribute("href"));
            var body = html.Element("body").Elements().ToList();
            // The body is expected as the heading, then the added elements in the order they were
            // added, then the footer.
            Assert.Equal(new[] { "header", "a", "section", "footer" }, body.Select(e => e.Name.LocalName));
            Assert.Equal("Heading A", body[0].Value);
            Assert.Equal("logo", (string)body[0].Element("div").Attribute("id"));
            Assert.Equal("first", body[1].Value);
            Assert.Equal("second", body[2].Value);
            Assert.Contains($"© {DateTime.Today.Year} ", body[3].Value);
        }

        [Fact]
        public void CreateReportWithoutSubDirectoryWritesFilesBesideTheHtml()
        {
            var htmlPath = Path.Combine(directory, "run2.html");

            HtmlReportCreator.CreateReport(new HtmlReport("Project B", "Heading B"), htmlPath, createSubDirectory: false);

            Assert.True(File.Exists(Path.Combine(directory, "style.css")));
            Assert.True(File.Exists(Path.Combine(directory, "Brimerel-Scientific-Single-Line-Light.png")));
            // With createSubDirectory false, no folder named after the file may appear; the link
            // below is the bare "style.css".
            Assert.False(Directory.Exists(Path.Combine(directory, "run2")));
            Assert.Equal("style.css", (string)XDocument.Load(htmlPath).Root.Element("head").Element("link").Attribute("href"));

            // A bare file name writes into the current directory.
            var currentDirectory = Environment.CurrentDirectory;
            // The current directory belongs to the whole process, so it is restored in finally
            // even if CreateReport throws.
            Environment.CurrentDirectory = directory;
            try
            {
                HtmlReportCreator.CreateReport(new HtmlReport("Project C", "Heading C"), "run3.html", createSubDirectory: false);
            }
            finally
            {
                Environment.CurrentDirectory = currentDirectory;
            }
            Assert.True(File.Exists(Path.Combine(directory, "run3.html")));
        }

        [Fact]
        public void CreateTestReportWritesTheSampleLayout()
        {
            var htmlPath = Path.Combine(directory, "sample.html");

            HtmlReportCreator.CreateTestReport(htmlPath);

            // The sample report follows the same default layout, with its extra files in a
            // "sample" folder.
            Assert.True(File.Exists(Path.Combine(directory, "sample", "style.css")));
            var body = XDocument.Load(htmlPath).Root.Element("body").Elements().ToList();
            // Expected top level: header, two sections, a row break div, a horizontal section and
            // the footer.
            Assert.Equal(new[] { "header", "section", "section", "div", "section", "footer" }, body.Select(e => e.Name.LocalName));
            Assert.Equal("darker", (string)body[1].Attribute("class"));
            Assert.Equal("flex-grow: 1;", (string)body[1].Attribute("style"));
            Assert.Equal("Right Section", body[2].Element("header").Value);
            Assert.Equal("flex-grow: 2;", (string)body[2].Attribute("style"));
            Assert.Equal("flex-break", (string)body[3].Attribute("class"));
            Assert.Equal("horizontal", (string)body[4].Attribute("class"));
            var subsections = body[4].Elements().ToList();
            // The horizontal section is expected to hold nine children, with a row break at index
            // 4 and inline font sizing on the last.
            Assert.Equal(9, subsections.Count);
            Assert.Equal("flex-break", (string)subsections[4].Attribute("class"));
            Assert.Equal("Subsection 7", subsections[7].Element("header").Value);
            Assert.Equal("font-size: 100%;", (string)subsections[8].Attribute("style"));
        }
    }
}
