/*
 * An empty class holding no state, with only a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace LineRiderSL
{
	public class Engine
	{
		public Engine()
		{
		}
	}
}
