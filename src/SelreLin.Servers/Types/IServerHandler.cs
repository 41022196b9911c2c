/*
 * Implemented by handlers that receive each judge data event.
 */
namespace SelreLin.Servers.Types;

public interface IServerHandler
{
    void HandleJudgeEvent(JudgeDataEventArgs e);
}
