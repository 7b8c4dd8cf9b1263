/*
 * Names the AP engine's numeric error codes. OK is zero, and every other code runs without gaps
 * from 1 to 42. A raw number can be cast to ApEngineErrorCodes to get its name; values outside 0
 * to 42 still cast but match no named member.
 */
namespace Dravevio.NextGenAP.App
{
	public static class ApEngineHelper
    {
		public enum ApEngineErrorCodes
		{
			/// <summary>
			/// Only OK is zero, so a check against OK tells success from every failure code at
			/// once.
			/// </summary>
			OK = 0,
			Generic = 1,
			InitFailed = 2,
			FileNotFound = 3,
			FileLoadFailed = 4,
			FileSaveFailed = 5,
			FileIDInvalid = 6,
			OutOfMemory = 7,
			DataItemNotFound = 8,
			ExecutionIDNotFound = 9,
			UnknownFunctionBlockID = 10,
			UnknownContainerType = 11,
			InvalidNumInputs = 12,
			InvalidInputType = 13,
			NotImplemented = 14,
			Busy = 15,
			InvalidState = 16,
			ProgramTooLarge = 17,
			EmptyProgram = 18,
			NoBlockData = 19,
			AddDataItemFailed = 20,
			TimelevelUpdateFailed = 21,
			ReqDriveAccessFailed = 22,
			RelDriveAccessFailed = 23,
			ParamUpdateFailed = 24,
			DataItemLinkFailed = 25,
			PtrParamConnectFailed = 26,
			PtrParamAddrNull = 27,
			ParameterNotFound = 28,
			ParameterTypeNotAllowed = 29,
			ParameterWriteProtected = 30,
			RequestNotSupported = 31,
			CRCMismatch = 32,
			PasscodeMismatch = 33,
			InvalidVersionType = 34,
			EngineVerMismatch = 35,
			BlockLibVerMismatch = 36,
			NullPointer = 37,
			TemplateProgram = 38,
			ParameterTypeMismatch = 39,
			EditingLocked = 40,
			APDisabled = 41,
			BlockLimitExceeded = 42
		};
	}
}
