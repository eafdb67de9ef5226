/*
 * Holds two string-keyed FloorBase maps, both created empty; nothing in this class fills or reads
 * them.
 */
namespace LineRiderSL
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Ink;
  using System.Collections.Generic;

  public class GridObjectY
  {
    public Dictionary<string, FloorBase> storage = new Dictionary<string, FloorBase>();
    public Dictionary<string, FloorBase> storage2 = new Dictionary<string, FloorBase>();

    public GridObjectY()
    {
    }
  }
}
