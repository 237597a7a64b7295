/*
 * Tests the get_info route against a simulated pin pad: each test sets the pad and simulator
 * values through the shared fixture, posts a route with a JSON body and checks the answer.
 */
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("service")]
public class ServiceTests
{
    private readonly ServiceFixture service;

    public ServiceTests(ServiceFixture service)
    {
        this.service = service;
    }

    [Fact]
    public void GetInfo_answers_with_the_serial_and_firmware_of_the_connected_pad()
    {
        service.Pad("AF60S");
        service.Sim("pinpad=AF60S", "serial=AF60S0012345", "firmware=V1.2.3");
        JObject info = JObject.Parse(service.Post("get_info", "{\"peri\":\"pinpad\"}"));
        Assert.Equal("AF60S0012345", (string)info["detail"]["peri_app"]["id"]);
        Assert.Equal("V1.2.3", (string)info["detail"]["peri_app"]["ver"]);
        Assert.Equal("AF60S", (string)info["detail"]["peri"]["model"]);

        // The new simulator values must come back, even with a body of just {}, so the details are
        // not kept from the first call and the peri field can be left out.
        service.Sim("pinpad=AF60S", "serial=AF60S0099999", "firmware=V2.0.0");
        info = JObject.Parse(service.Post("get_info", "{}"));
        Assert.Equal("AF60S0099999", (string)info["detail"]["peri_app"]["id"]);
        Assert.Equal("V2.0.0", (string)info["detail"]["peri_app"]["ver"]);
    }

    [Fact]
    public void An_empty_body_gives_304()
    {
        Assert.Equal("Error:-304", service.Post("get_info", ""));
    }
}
