/*
 * Holds a map from string keys to GridObjectY entries, empty when created.
 */
using System.Collections.Generic;

namespace LineRiderSL
{
	public class GridObject
	{
		public Dictionary<string, GridObjectY> Y = new Dictionary<string, GridObjectY>();
		public GridObject()
		{
		}
	}
}
