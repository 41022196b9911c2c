using System;

namespace SelreLin.App.ImportExport.FIS.Live;

/// <summary>
///     Ski Jumping Events DTD
/// </summary>
[Serializable]
public class Keepalive;
