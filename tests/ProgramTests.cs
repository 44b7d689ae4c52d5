/*
 * Runs MergeImporterInfo.exe under mono against a fresh temporary folder of XML inputs and checks
 * the merged file it writes beside its own copy. The constructor builds a unique root with "bin"
 * and "in" folders, copies the exe into "bin" and writes three inputs, and Dispose deletes the
 * whole root. Run starts the process and returns its standard output. Each test then loads
 * Merged.xml from the exe folder or checks that it was not created.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace MergeImporterInfo.Tests
{
   /// <summary>
   /// Starts MergeImporterInfo.exe under mono as a user does. Each test runs its own copy of the exe,
   /// since the merged file is written beside it.
   /// </summary>
   public class ProgramTests : IDisposable
   {
      static readonly XNamespace X = "urn:x";
      /// <summary>
      /// A GUID in "N" format gives 32 hex digits without hyphens, so each test instance gets its
      /// own folder.
      /// </summary>
      readonly string m_root = Path.Combine(Path.GetTempPath(), "mii-" + Guid.NewGuid().ToString("N"));
      readonly string m_exeFolder;
      readonly string m_input;

      public ProgramTests()
      {
         m_exeFolder = Directory.CreateDirectory(Path.Combine(m_root, "bin")).FullName;
         m_input = Directory.CreateDirectory(Path.Combine(m_root, "in")).FullName;
         File.Copy(Path.Combine(AppContext.BaseDirectory, "MergeImporterInfo.exe"), Path.Combine(m_exeFolder, "MergeImporterInfo.exe"));
         // a.xml uses the "ai" prefix and b.xml the default namespace, but both roots are urn:x
         // Importer, so both are expected in the merge. c.xml has an Other root and should be left
         // out.
         File.WriteAllText(Path.Combine(m_input, "a.xml"), "<ai:Importer xmlns:ai=\"urn:x\"><ai:Name>A</ai:Name></ai:Importer>");
         File.WriteAllText(Path.Combine(m_input, "b.xml"), "<Importer xmlns=\"urn:x\"><Name>B</Name></Importer>");
         File.WriteAllText(Path.Combine(m_input, "c.xml"), "<Other xmlns=\"urn:x\"><Name>C</Name></Other>");
      }

      public void Dispose() => Directory.Delete(m_root, true);

      string Merged => Path.Combine(m_exeFolder, "Merged.xml");

      string Run(params string[] args)
      {
         var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, UseShellExecute = false };
         start.ArgumentList.Add(Path.Combine(m_exeFolder, "MergeImporterInfo.exe"));
         foreach (var arg in args)
            start.ArgumentList.Add(arg);
         // Standard output is read to the end before waiting, so the child cannot stall on a full
         // pipe. WaitForExit returns false after 60 seconds, which fails the test.
         using var process = Process.Start(start);
         string output = process.StandardOutput.ReadToEnd();
         Assert.True(process.WaitForExit(60000));
         return output;
      }

      /// <summary>
      /// Sorting the Name values makes the check independent of merge order. An element without
      /// Name yields null through the string cast.
      /// </summary>
      static string[] Names(XElement parent) =>
         parent.Elements().Select(e => (string)e.Element(X + "Name")).OrderBy(n => n).ToArray();

      [Fact]
      public void MergesMatchingRootsUnderContextPlusS()
      {
         // The switches are given in mixed case.
         Run("-namespace", "urn:x", "-outxmlname", "Merged.xml", "-PATH", m_input, "-Context", "Importer");

         XElement root = XDocument.Load(Merged).Root;
         Assert.Equal(X + "Importers", root.Name);
         // The merged root is expected to declare the "ai" prefix for urn:x.
         Assert.Equal("urn:x", root.Attribute(XNamespace.Xmlns + "ai")?.Value);
         Assert.All(root.Elements(), e => Assert.Equal(X + "Importer", e.Name));
         Assert.Equal(new[] { "A", "B" }, Names(root));
         // Output must land in the exe folder, not in the input folder.
         Assert.False(File.Exists(Path.Combine(m_input, "Merged.xml")));
      }

      [Fact]
      public void ReplacesAnEarlierOutputFile()
      {
         // A stale Merged.xml holding "Old" must be replaced, not added to.
         File.WriteAllText(Merged, "<ai:Importers xmlns:ai=\"urn:x\"><ai:Importer><ai:Name>Old</ai:Name></ai:Importer></ai:Importers>");

         Run("-namespace", "urn:x", "-outxmlname", "Merged.xml", "-path", m_input, "-context", "Importer");

         Assert.Equal(new[] { "A", "B" }, Names(XDocument.Load(Merged).Root));
      }

      [Theory]
      [InlineData("-namespace", "urn:x", "-outxmlname", "Merged.xml", "-path", "missing-folder", "-context", "Importer")]
      [InlineData("-namespace", "urn:x", "-outxmlname", "Merged.xml", "-path", "IN", "Importer", "extra")]
      public void RefusesIncorrectArguments(params string[] args)
      {
         // InlineData accepts only constants, so the "IN" token is swapped for the real input path
         // here.
         string output = Run(args.Select(a => a == "IN" ? m_input : a).ToArray());

         Assert.Contains("Arguments are incorrect", output);
         Assert.False(File.Exists(Merged));
      }

      [Fact]
      public void TooFewArgumentsAreReported()
      {
         string output = Run();

         // With no arguments, the message differs from the one for wrong arguments.
         Assert.Contains("was not called with correct set of arguments", output);
         Assert.False(File.Exists(Merged));
      }
   }
}
