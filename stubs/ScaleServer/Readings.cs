// Stand-in for the scale server's devices: the readings file that gives each scale's current weight.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ScaleServer {
  /// <summary>
  /// The readings file: one line per scale, "scale name=reading", e.g. "Scale 1=12000 kg". Blank lines and lines starting
  /// with # are skipped; names compare without case, spaces around name and reading are dropped. The file is read on each
  /// request, so editing it changes what the scales show. A scale without a line reads "0 kg".
  /// </summary>
  public class Readings {
    readonly string path;

    public Readings(string path) { this.path = path; }

    public string Get(string scaleName) {
      foreach (string line in ReadLines()) {
        if (TrySplit(line, out string name, out string reading) && string.Equals(name, scaleName, StringComparison.OrdinalIgnoreCase))
          return reading;
      }
      return "0 kg";
    }

    /// <summary>Writes the reading of one scale back to the file, replacing its line or adding one.</summary>
    public void Set(string scaleName, string reading) {
      List<string> lines = ReadLines();
      int index = lines.FindIndex(line => TrySplit(line, out string name, out _) && string.Equals(name, scaleName, StringComparison.OrdinalIgnoreCase));
      string newLine = scaleName + "=" + reading;
      if (index >= 0) lines[index] = newLine; else lines.Add(newLine);
      File.WriteAllLines(path, lines, new UTF8Encoding(false));
    }

    List<string> ReadLines() {
      return File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
    }

    static bool TrySplit(string line, out string name, out string reading) {
      name = reading = null;
      int equals = line.IndexOf('=');
      if (line.TrimStart().StartsWith("#") || equals < 0) return false;
      name = line.Substring(0, equals).Trim();
      reading = line.Substring(equals + 1).Trim();
      return true;
    }
  }
}
