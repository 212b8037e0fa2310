/*
 * Carries one scale's data across the RemObjects SDK remoting layer. Each property setter stores
 * its value and raises a change notification. WriteComplex streams the six fields and ReadComplex
 * reads them back, both in the field order the serializer asks for. ScaleData_Activator supplies
 * new instances through the Remotable attribute.
 */
using System;
using System.Reflection;
using RemObjects.SDK;
using RemObjects.SDK.Types;
using System.ComponentModel;

namespace Syderex.Module {
  #region ScaleData

  /// <summary>
  /// ScaleData
  /// </summary>
  [Serializable]
  [Remotable(ActivatorClass=typeof(ScaleData_Activator))]
  [System.Reflection.Obfuscation(Exclude=true)]
  public class ScaleData : ComplexType {

    // Instance-level field members
    private Guid ___Oid;
    public virtual Guid Oid {
		get { return ___Oid; }
		set { ___Oid = value; TriggerPropertyChanged(@"Oid"); }
    }

    private string ___Name;
    /// <summary>
    /// StreamAs sends Name, Description and Weight as ANSI strings rather than Unicode ones.
    /// </summary>
    [StreamAs(StreamingFormat.AnsiString)]
    public virtual string Name {
		get { return ___Name; }
		set { ___Name = value; TriggerPropertyChanged(@"Name"); }
    }

    private string ___Description;
    [StreamAs(StreamingFormat.AnsiString)]
    public virtual string Description {
		get { return ___Description; }
		set { ___Description = value; TriggerPropertyChanged(@"Description"); }
    }

    /// <summary>
    /// Weight is text; Client.GetNet parses only its first whitespace-separated token as a number.
    /// </summary>
    private string ___Weight;
    [StreamAs(StreamingFormat.AnsiString)]
    public virtual string Weight {
		get { return ___Weight; }
		set { ___Weight = value; TriggerPropertyChanged(@"Weight"); }
    }

    private bool ___ShowReboot;
    public virtual bool ShowReboot {
		get { return ___ShowReboot; }
		set { ___ShowReboot = value; TriggerPropertyChanged(@"ShowReboot"); }
    }

    private bool ___ShowZero;
    public virtual bool ShowZero {
		get { return ___ShowZero; }
		set { ___ShowZero = value; TriggerPropertyChanged(@"ShowZero"); }
    }

    #region ReadComplex Override

    /// <summary>
    /// With a strict record order the fields are read in declaration order; otherwise they are read
    /// in alphabetical order by name (Description, Name, Oid, ShowReboot, ShowZero, Weight). Each
    /// branch must keep the same order as the matching branch in WriteComplex.
    /// </summary>
    public override void ReadComplex(Serializer serializer) {
      if (serializer.RecordStrictOrder) {
        Oid = serializer.ReadGuid(@"Oid");
        Name = serializer.ReadAnsiString(@"Name");
        Description = serializer.ReadAnsiString(@"Description");
        Weight = serializer.ReadAnsiString(@"Weight");
        ShowReboot = serializer.ReadBoolean(@"ShowReboot");
        ShowZero = serializer.ReadBoolean(@"ShowZero");
      } else {
        Description = serializer.ReadAnsiString(@"Description");
        Name = serializer.ReadAnsiString(@"Name");
        Oid = serializer.ReadGuid(@"Oid");
        ShowReboot = serializer.ReadBoolean(@"ShowReboot");
        ShowZero = serializer.ReadBoolean(@"ShowZero");
        Weight = serializer.ReadAnsiString(@"Weight");
      }
    }
    #endregion
    #region WriteComplex Override
    /// <summary>
    /// This writes in the same two orders that ReadComplex reads, so a field added here must be
    /// added to both branches there too.
    /// </summary>
    public override void WriteComplex(Serializer serializer) {
      if (serializer.RecordStrictOrder) {
        serializer.WriteGuid(@"Oid", Oid);
        serializer.WriteAnsiString(@"Name", Name);
        serializer.WriteAnsiString(@"Description", Description);
        serializer.WriteAnsiString(@"Weight", Weight);
        serializer.WriteBoolean(@"ShowReboot", ShowReboot);
        serializer.WriteBoolean(@"ShowZero", ShowZero);
      } else {
        serializer.WriteAnsiString(@"Description", Description);
        serializer.WriteAnsiString(@"Name", Name);
        serializer.WriteGuid(@"Oid", Oid);
        serializer.WriteBoolean(@"ShowReboot", ShowReboot);
        serializer.WriteBoolean(@"ShowZero", ShowZero);
        serializer.WriteAnsiString(@"Weight", Weight);
      }
    }

    #endregion
    #region Constructor
    public ScaleData() {
    }
    #endregion
  }
  #endregion

  #region ScaleData_Activator
  /// <summary>
  /// Activator for ScaleData
  /// </summary>
  [System.Reflection.Obfuscation(Exclude=true, ApplyToMembers=false)]
  public class ScaleData_Activator : ITypeActivator {
    /// <summary>
    /// The Remotable attribute names this class as the activator, which returns an empty ScaleData
    /// with every field at its default.
    /// </summary>
    public object CreateInstance() {
      return new ScaleData();
    }
  }
  #endregion
}
