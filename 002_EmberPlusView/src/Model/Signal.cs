/*
 * Holds one signal of a matrix, with its number, index, label, presence flag and the list of
 * source numbers connected to it. A new signal starts as present with no connections.
 */
namespace EmberPlusView.Model
{
  using System.Collections.Generic;

  internal sealed class Signal
  {
    private readonly List<int> _connectedSources = new List<int>();

    public Signal(Matrix matrix, int number, int signalIndex)
    {
      this.Matrix = matrix;
      this.Index = signalIndex;
      this.Number = number;
      this.IsPresent = true;
    }

    public Matrix Matrix { get; }

    public int Number { get; }

    public int Index { get; }
    
    public bool IsPresent { get; set; }

    public string Label { get; set; }

    public IEnumerable<int> ConnectedSources
    {
      get { return _connectedSources; }
    }

    public int ConnectedSourcesCount
    {
      get { return _connectedSources.Count; }
    }

    /// <summary>
    /// With isAbsolute true, the list is replaced: connecting [2, 5] onto [1] gives [2, 5]. With
    /// isAbsolute false, the sources are appended, giving [1, 2, 5]. Duplicates are kept. Null
    /// sources with isAbsolute true just clear the list.
    /// </summary>
    public void Connect(IEnumerable<int> sources, bool isAbsolute)
    {
      if (isAbsolute)
      {
        _connectedSources.Clear();
      }

      if (sources != null)
      {
        _connectedSources.AddRange(sources);
      }
    }
  }
}
