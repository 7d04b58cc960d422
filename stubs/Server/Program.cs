// Stand-in for the registration server (an ASP.NET Core minimal API holding devices and
// registrations in memory): the routes that IDeviceApiService, IRegistrationApiService and
// MobileImportManager's direct calls use, under /api. Ids are given in order from 1; a failure
// answers with an error status and {"errorMessage": "..."}.
var app = WebApplication.CreateBuilder(args).Build();
var devices = new Dictionary<int, Device>();
var registrations = new Dictionary<int, Registration>();
var gate = new object();

IResult Error(int status, string message) => Results.Json(new { errorMessage = message }, statusCode: status);
IResult NotFound(string what, int id) => Error(404, $"{what} {id} not found");

var api = app.MapGroup("/api/v1");

api.MapGet("/devices/{id:int}", (int id) =>
{
    lock (gate)
        return devices.TryGetValue(id, out var device) ? Results.Ok(device) : NotFound("Device", id);
});

api.MapGet("/devices/{id:int}/options", (int id) =>
{
    lock (gate)
        return devices.ContainsKey(id) ? Results.Ok(new List<Option>()) : NotFound("Device", id);
});

api.MapPost("/devices", (Device device) =>
{
    lock (gate)
    {
        device.DeviceId = devices.Count + 1;
        devices[device.DeviceId] = device;
        return Results.Ok(device);
    }
});

api.MapPost("/devices/{id:int}", (int id, Device device) =>
{
    lock (gate)
    {
        if (!devices.ContainsKey(id))
            return NotFound("Device", id);
        device.DeviceId = id;
        devices[id] = device;
        return Results.Ok(device);
    }
});

api.MapGet("/registrations/{id:int}", (int id) =>
{
    lock (gate)
        return registrations.TryGetValue(id, out var registration) ? Results.Ok(registration) : NotFound("Registration", id);
});

api.MapGet("/registrations/{id:int}/options", (int id) =>
{
    lock (gate)
        return registrations.ContainsKey(id) ? Results.Ok(new List<Option>()) : NotFound("Registration", id);
});

// A new registration is REGISTERED, with the user name as its profile header and the email as
// its profile info.
api.MapPost("/registrations", (NewRegistration request) =>
{
    if (string.IsNullOrWhiteSpace(request.UserName))
        return Error(400, "A user name is required");
    if (string.IsNullOrWhiteSpace(request.UserPassword))
        return Error(400, "A password is required");
    lock (gate)
    {
        var registration = new Registration
        {
            RegistrationId = registrations.Count + 1,
            DeviceId = request.DeviceId,
            Status = "REGISTERED",
            UserName = request.UserName,
            ProfileHeader = request.UserName,
            ProfileInfo = request.UserEmail,
        };
        registrations[registration.RegistrationId] = registration;
        return Results.Ok(registration);
    }
});

api.MapPost("/registrations/{id:int}/status", (int id, RegistrationStatus change) =>
{
    lock (gate)
    {
        if (!registrations.TryGetValue(id, out var registration))
            return NotFound("Registration", id);
        registration.Status = change.Status;
        registration.StatusMessage = change.StatusMessage;
        return Results.Ok(registration);
    }
});

app.Run();

class Device
{
    public int DeviceId { get; set; }
    public string PlatformDeviceId { get; set; }
    public string PlatformName { get; set; }
    public string PlatformVersion { get; set; }
    public string IdiomName { get; set; }
    public string Manufacturer { get; set; }
    public string ModelName { get; set; }
    public string DeviceName { get; set; }
}

class Registration
{
    public int DeviceId { get; set; }
    public int RegistrationId { get; set; }
    public string Status { get; set; }
    public string StatusMessage { get; set; }
    public string SiteCode { get; set; }
    public string UserName { get; set; }
    public string ProfileHeader { get; set; }
    public string ProfileInfo { get; set; }
    public string ProfileFooter { get; set; }
}

class NewRegistration
{
    public int DeviceId { get; set; }
    public string UserName { get; set; }
    public string UserPassword { get; set; }
    public string UserEmail { get; set; }
    public Dictionary<string, string> Fields { get; set; }
}

class RegistrationStatus
{
    public string Status { get; set; }
    public string StatusMessage { get; set; }
}

class Option
{
    public string Key { get; set; }
    public string Value { get; set; }
}
