/*
 * Decodes short text messages into judge events. The first character picks the event kind, the
 * second is skipped, and the number runs from the third character up to the first semicolon.
 * Subclasses supply the transport and pass each message to HandleMessage.
 */
using System;
using System.Globalization;
using SelreLin.Lib.Extensions;
using SelreLin.Servers.Types;

namespace SelreLin.Servers;

public abstract class EmitServer : MultiHillServer
{
    protected EmitServer(IServerHandler handler) : base(handler)
    {
    }

    protected virtual void HandleMessage(string? message)
    {
        if (message.IsNullOrEmpty()) return;

        var type = message[0];

        // Substring(2) throws for a message shorter than two characters.
        var numberString = message.Split(';')[0].Substring(2);
        if (decimal.TryParse(numberString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var fullNumber))
        {
            // Style values arrive as deductions from 20, so "1:3.5" gives StyleA 16.5. Distance
            // and speed keep the number as sent, and types '7' and '8' map to hills 0 and 1.
            var subNumber = new decimal(20) - fullNumber;

            JudgeDataEventArgs? args = type switch
            {
                '1' => new StyleDataEventArgs(JudgeType.StyleA, subNumber, null, null, null),
                '2' => new StyleDataEventArgs(JudgeType.StyleB, subNumber, null, null, null),
                '3' => new StyleDataEventArgs(JudgeType.StyleC, subNumber, null, null, null),
                '4' => new StyleDataEventArgs(JudgeType.StyleD, subNumber, null, null, null),
                '5' => new StyleDataEventArgs(JudgeType.StyleE, subNumber, null, null, null),
                '6' => new DistanceDataEventArgs(fullNumber, null, false, null, null),
                '7' => new SpeedDataEventArgs(fullNumber, GetHillId(0)),
                '8' => new SpeedDataEventArgs(fullNumber, GetHillId(1)),
                _ => null
            };

            if (args != null)
                OnReceived(args);
        }
    }
}
