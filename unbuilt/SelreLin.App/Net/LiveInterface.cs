/*
 * Sends the live-results calls through a shared WebSession. Start and Finish post the token as a
 * name/value pair. SendDelta sends the delta as the request body, with the token and hash in the
 * query string. UpdateData sends the data as JSON, with the token as an argument. Both upload
 * methods pass the session's uploaded count out.
 */
using System.Collections.Generic;
using SelreLin.Core.Net;
using SelreLin.Live.Types;

namespace SelreLin.App.Net;

public class LiveInterface : ILiveInterface {
    private readonly WebSession _session;

    public LiveInterface(WebSession session) {
        _session = session;
    }

    public void Start(string token) {
        _session.SendPost("https://timing.example/api/live-start", true,
            new[] { "token", token }
        );
    }

    public void Finish(string token) {
        _session.SendPost("https://timing.example/api/live-finish", true,
            new[] { "token", token }
        );
    }

    public bool SendDelta(string token, string delta, string hash, out int uploaded) {
        var url = "https://timing.example/api/live-update-delta"
                  + "?token=" + token + "&hash=" + hash;

        var response = _session.SendData(url, true, delta, out uploaded);
        // Only an exact, case-sensitive success reply returns true.
        return response == "success";
    }

    public bool UpdateData(string token, string data, out int uploaded) {
        var args = new Dictionary<string, string> { { "token", token } };
        var response = _session.SendJson("https://timing.example/api/live-update", true, data, args, out uploaded);
        return response == "success";
    }
}
