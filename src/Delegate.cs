/*
 * Declares nine callback types that each take one EventVo and return nothing. The upload classes
 * fill the EventVo, invoke the callback, then read back values the handler set on it.
 */
using Com.Obtarix.KUpload.Util;

namespace Com.Obtarix.KUpload
{
	public delegate void AfterDownloadEventDelegate(EventVo pEventVo);

	public delegate void AfterUploadEventDelegate(EventVo pEventVo);

	public delegate void BeforeDownloadEventDelegate(EventVo pEventVo);

	public delegate void BeforeResumeUploadEventDelegate(EventVo pEventVo);

	public delegate void BeforeUploadEventDelegate(EventVo pEventVo);

	public delegate void CustomRequestEventDelegate(EventVo pEventVo);

	public delegate void ExecuteDownloadEndEventDelegate(EventVo pEventVo);

	public delegate void ExecuteDownloadEventDelegate(EventVo pEventVo);

	public delegate void LoggerEventDelegate(EventVo pEventVo);
}
