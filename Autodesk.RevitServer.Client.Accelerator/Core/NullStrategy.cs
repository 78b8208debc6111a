/*
 * Supplies a strategy whose Execute does nothing, while activity notifications and completion go
 * straight to the base strategy's handling.
 */
using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;

namespace Autodesk.RevitServer.Client.Accelerator.Core
{
  /// <summary>
  /// A strategy that does nothing when executed.
  /// </summary>
  internal class NullStrategy : AbstractStrategy
  {
    /// <summary>
    /// Each instance gets its own child of the application-wide context when it is constructed.
    /// </summary>
    private IExecutionContext context = ApplicationServices.Context.CreateChildContext();

    public NullStrategy()
    {
    }

    public override void Execute()
    {
    }

    public override void OnNext(ActivityInfo value)
    {
      base.OnNext(value);
    }

    public override void OnCompleted()
    {
      base.OnCompleted();
    }
  }
}
