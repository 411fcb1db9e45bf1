/*
 * Serializable launcher entry: a command name, its target, optional arguments, working directory
 * and display name.
 */
using System.Runtime.Serialization;

namespace MoonlightLauncher {
 [DataContract] public class Entry {
  [DataMember] public string Name { get; set; }
  [DataMember] public string Target { get; set; }
  [DataMember] public string Arguments { get; set; }
  [DataMember] public string WorkingDirectory { get; set; }
  [DataMember] public string DisplayName { get; set; }
  /// <summary>
  /// DisplayName is left null here; Preserve and Commands.Find treat null and empty alike.
  /// </summary>
  public Entry() { Name = Target = Arguments = WorkingDirectory = ""; }
  public Entry(string name, string target) : this() { Name = name; Target = target; }
 }
}
