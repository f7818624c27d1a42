/*
 * Calls each part of Aster once on values made here and prints what comes back.
 */
using System.Security.Cryptography;
using Aster.Analysis;
using Aster.Core;
using Aster.Licensing;

// Only the second sample has a NaN coordinate, the case AnalysisTests counts as missing; the
// printed counts come from PatternResult.
var pattern = new PatternResult(
    [new(0.0, 120, 80, 0.9), new(0.1, double.NaN, 80, 0.9), new(0.2, 124, 82, 0.7)],
    640, 480, new TrackingRegion(100, 60, 64, 64));
Console.WriteLine($"Pattern samples: {pattern.ValidCount} valid, {pattern.MissingCount} missing");

using var deviceKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
var request = LicenseProtocol.SignRequest("activate", "EXAMPLE-KEY", LicenseProtocol.Hash("example-device"), deviceKey, DateTimeOffset.UtcNow);
Console.WriteLine($"Licence request verifies as signed: {LicenseProtocol.VerifyRequest(request)}");
// The with copy keeps the old Signature, which was made over Operation too, so this check is
// expected to print False.
Console.WriteLine($"Licence request verifies with its operation changed: {LicenseProtocol.VerifyRequest(request with { Operation = "deactivate" })}");

// The nested initializer sets members on the profile's existing TurboShortcut object, so Gesture
// stays LongPress and HoldMs stays 600.
var profile = new ControllerProfile { TurboShortcut = { Enabled = true, Button = PadButton.A } };
profile.Macros.Add(TurboMacro.Create(PadButton.A, 100, MacroRunMode.WhileHeld));
Console.WriteLine($"Turbo shortcut on A beside '{profile.Macros[0].Name}': {TurboShortcut.FindConflict(profile) ?? "no conflict"}");

var recorder = new MacroRecorder();
recorder.Start();
// The neutral frame at 0.0 arms the recorder, and the A press at 0.2 then sets time zero.
recorder.Observe(InputFrame.Neutral, 0.0);
recorder.Observe(InputFrame.Neutral with { Buttons = PadButton.A }, 0.2);
recorder.Observe(InputFrame.Neutral with { Buttons = PadButton.A, RightTrigger = 1 }, 0.5);
recorder.Observe(InputFrame.Neutral, 0.9);
recorder.Stop(1.0);
Console.WriteLine("Recorded sequence:");
// Traced through MacroRecorder, this prints Press A, Wait 300, SetRightTrigger 1, Wait 400,
// Release A, SetRightTrigger 0 and a closing Wait 100 up to the stop at 1.0.
foreach (var step in recorder.TakeResult()!.Steps)
{
    Console.WriteLine($"  {step.Kind} {step.Button} {step.DurationMs} ms {step.ValueX}");
}
