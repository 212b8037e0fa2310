// Stand-in for the remote-call SDK's base class of structured wire values.
using System.ComponentModel;

namespace RemObjects.SDK.Types {
  /// <summary>A structured value that writes and reads its own fields through a serializer.</summary>
  public abstract class ComplexType : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;

    public abstract void ReadComplex(Serializer serializer);

    public abstract void WriteComplex(Serializer serializer);

    protected void TriggerPropertyChanged(string propertyName) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
