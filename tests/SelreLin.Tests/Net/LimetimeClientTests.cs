/*
 * Runs LimetimeClient against a local HTTP stub that checks the API key and answers by path. It
 * lists races, selects one and reads its laps, and checks that a refusal raises LimetimeException
 * with the service's message.
 */
using SelreLin.Net.Communication;

namespace SelreLin.Tests.Net;

public class LimetimeClientTests
{
    [Fact]
    public void GetListAndLaps_ReadTheApiWithTheKey()
    {
        // A wrong key gets 401 with a message body. The race list and the laps of r7 return fixed
        // JSON, and any other path gets 404.
        using var api = new LoopbackHttp(r => r.Headers["X-Api-Key"] != "secret" ? (401, "{\"message\":\"bad key\"}")
            : r.Url!.AbsolutePath switch
            {
                "/races" => (200, "[{\"id\":\"r7\",\"race\":{\"displayNamePrimary\":\"Sprint\"},\"startDateTime\":\"2025-01-05T10:00:00\",\"timeZone\":1}]"),
                "/races/r7/laps" => (200, "[{\"lapDateTime\":\"2025-01-05T09:12:30Z\",\"lapIndex\":2,\"registrationNumber\":14}]"),
                _ => (404, "not found")
            });
        var client = new LimetimeClient(api.Address, "secret", 2000);

        // GetLaps reads the laps of the selected race, here the path built from id r7.
        client.SelectedRace = Assert.Single(client.GetList());
        var lap = Assert.Single(client.GetLaps());

        Assert.Equal("Sprint", client.SelectedRace.Race?.DisplayNamePrimary);
        // The time of day equals the UTC time in the JSON, not shifted by the race's timeZone of
        // 1.
        Assert.Equal(new TimeSpan(9, 12, 30), lap.LapDateTime?.TimeOfDay);
        Assert.Equal((2, 14), (lap.LapIndex, lap.RegistrationNumber));
    }

    [Fact]
    public void Refusal_RaisesLimetimeExceptionWithTheServiceMessage()
    {
        using var api = new LoopbackHttp(_ => (401, "{\"message\":\"bad key\"}"));
        var client = new LimetimeClient(api.Address, "wrong", 2000);

        // LimetimeMessage carries the "message" field of the error body.
        var ex = Assert.Throws<LimetimeClient.LimetimeException>(() => client.GetList());
        Assert.Equal("bad key", ex.LimetimeMessage);
    }
}
