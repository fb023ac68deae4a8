/*
 * Callback signatures for the native layer. Those returning Result let the handler report an
 * outcome such as Success or FunctionFailed, while the void ones (logging, progress, grabbers)
 * only receive information.
 */
using Calrefen.EPass.Types;

namespace Calrefen.ePass
{
    public delegate Result CustomCASelectHandler(ProtocolSelectInfo selectinfo);
    public delegate void CustomDataGrabber(DataGrabberInfo datagrabberinfo);
    public delegate Result CustomFunction(CustomInterfaceType type, int senderid, MapObject obj);
    public delegate void CustomLogging(LogLevel level, string logmessage);
    public delegate Result CustomPACESelectHandler(ProtocolSelectInfo selectinfo);
    public delegate void CustomProgressReporter(PerformProgressInfo progressinfo);
    public delegate Result CustomTAGetCertChainHandler(TADataInfo datainfo);
    public delegate Result CustomTASignChallengeHandler(TADataInfo datainfo);
    public delegate void CustomValidationGrabber(ValidationGrabberInfo validationgrabberinfo);
}
