// Stand-in for the renderer API: the result code of every renderer call (several names are aliases the callers use).
namespace Eltador.RendererApi;

public enum EltadorResult
{
    Ok = 0,
    Okay = Ok,
    Success = Ok,
    OK = Ok,

    Fail = 1,
    Failure = Fail,
    FAILURE = Fail,

    Cancelled = 2,
    CANCELED = Cancelled,

    ErrApiNotAvailable = 3,
    ErrorApiMissing = ErrApiNotAvailable,

    NoActiveDocument = 4,

    NotRunning = 5,

    /// <summary>
    /// The call does not fit the renderer's current state, e.g. a capture while another runs.
    /// </summary>
    InvalidOperation = 6,
    INVALID_OPERATION = InvalidOperation,

    InvalidArgument = 7,
}
