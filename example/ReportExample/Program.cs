/*
 * Builds a demonstration report from the command line and writes it to disk next to the library's
 * built-in sample report. The first argument names the output folder, and any further arguments
 * are image files. An overview section shows a horizontal layout with widths and a row break. A
 * results section holds two data grids, composed text and a link, and an images section takes the
 * remaining arguments. Both HTML files go into the same folder, and the method returns 0, or 1
 * with a usage message when no folder is given.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Plugin.SEM.HtmlReportCreator.Datastructure;

namespace Plugin.SEM.HtmlReportCreator.Example
{
    /// <summary>
    /// Writes OUTPUT_FOLDER/report.html, which uses every element type, and OUTPUT_FOLDER/sample.html.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments nothing is written; the usage goes to standard error and exit code
            // 1 signals the failure.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: ReportExample.exe OUTPUT_FOLDER [IMAGE...]");
                return 1;
            }
            // Resolving once against the current directory gives both output files, and the
            // printed message, the same absolute folder.
            var outputFolder = Path.GetFullPath(args[0]);

            var report = new HtmlReport("Example project", "Example | Report Preview");

            var overview = new HtmlSection(title: "Overview", layout: HtmlSectionInnerLayout.Horizontal);
            overview.AddElement(new HtmlSection(title: "Left", cssClass: "lighter"));
            // The tests show relativeWidth rendered as a flex-grow value, so this section takes
            // twice the share of the one with the default width.
            overview.AddElement(new HtmlSection(title: "Right, twice as wide", cssClass: "darker", relativeWidth: 2));
            // A row break renders as a flex-break div, which pushes "Next row" onto a new line
            // under the two sections above it.
            overview.AddElement(new HtmlSectionRowBreak());
            overview.AddElement(new HtmlSection(title: "Next row", cssClass: "lighter"));
            report.AddElement(overview);
            report.AddElement(new HtmlSectionRowBreak());

            var results = new HtmlSection(title: "Results");
            results.AddElement(new HtmlDataGrid("Checks")
            {
                { "Voltage", "5 kV" },
                { "Calibration", HtmlText.Succeeded },
                HtmlDataGrid.Separator,
                { "Detector", HtmlText.Failed },
                { "Stage", HtmlText.NA }
            });
            results.AddElement(new HtmlDataGrid(Environment.OSVersion, "Operating system",
                excludeFilter: new[] { "ServicePack" }));
            results.AddElement("Overall: " + new HtmlText("1 check failed", new XAttribute("class", "failed")));
            results.AddElement(new HtmlLink("https://example.com/", "Project page"));
            report.AddElement(results);

            var images = new HtmlSection(title: "Images", layout: HtmlSectionInnerLayout.Horizontal);
            // Index 0 is the output folder, so images start at 1; with a single argument the
            // images section is still added, just empty.
            for (var i = 1; i < args.Length; i++)
                images.AddElement(new HtmlImage(Path.GetFullPath(args[i])));
            report.AddElement(images);

            // By default the stylesheet and logo go into a folder named after the HTML file
            // ("report") beside it.
            HtmlReportCreator.CreateReport(report, Path.Combine(outputFolder, "report.html"));
            HtmlReportCreator.CreateTestReport(Path.Combine(outputFolder, "sample.html"));
            Console.WriteLine($"Wrote {Path.Combine(outputFolder, "report.html")} and {Path.Combine(outputFolder, "sample.html")}");
            return 0;
        }
    }
}
