using System;

namespace Bauplanung.Logic
{
  /// <summary>
  /// Thrown when the work items of a project cannot all be scheduled with its parameters.
  /// </summary>
  internal class EinplanungNichtMoeglichException : Exception
  {
  }
}
