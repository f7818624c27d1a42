/*
 * Device contracts: an input source scans, selects a device by id and polls frames, while an
 * output connects, accepts submitted frames and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Aster.Core;

public interface IControllerInput : IDisposable
{
    string Status { get; }
    IReadOnlyList<ControllerDevice> Scan();
    bool Select(string id);
    bool TryRead(out InputFrame frame);
}

public interface IControllerOutput : IDisposable
{
    bool IsConnected { get; }
    string Status { get; }
    bool Connect();
    bool Submit(InputFrame frame);
    void Disconnect();
}
