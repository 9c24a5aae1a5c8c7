using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
	/// <summary>
	/// Represents a CompileFarm error code.
	/// </summary>
	public enum FarmResult
	{
		/// <summary>
		/// The operation was successful.
		/// </summary>
		[XmlEnum(Name = "0")]
		Success = 0,                    // 0

		// accessible base error code
		/// <summary>
		/// The operation encountered an unspecified error.
		/// </summary>
		[XmlEnum(Name = "-123000")]
		BaseError = -123000,

		/// <summary>
		/// The authentication failed.
		/// </summary>
		[XmlEnum(Name = "-123001")]
		AuthenticationFailure  = -123001,

		/// <summary>
		/// The specified capability was not defined.
		/// </summary>
		[XmlEnum(Name = "-123002")]
		CapabilityNotDefined  = -123002,

		/// <summary>
		/// The specified capability is invalid.
		/// </summary>
		[XmlEnum(Name = "-123003")]
		InvalidCapabilityName  = -123003,

		/// <summary>
		/// The capability has reached its limit.
		/// </summary>
		[XmlEnum(Name = "-123004")]
		CapabilityLimitReached  = -123004,

		/// <summary>
		/// The specified description is invalid.
		/// </summary>
		[XmlEnum(Name = "-123005")]
		InvalidDescription = -123005,

		/// <summary>
		/// The specified worker identifier is invalid.
		/// </summary>
		[XmlEnum(Name = "-123006")]
		InvalidWorkerId  = -123006,

		/// <summary>
		/// The specified job identifier is invalid.
		/// </summary>
		[XmlEnum(Name = "-123007")]
		InvalidJobId = -123007,

		/// <summary>
		/// The number of jobs on the Farm has exceeds its limit. 
		/// </summary>
		[XmlEnum(Name = "-123008")]
		JobLimitReached  = -123008,

		/// <summary>
		/// The specified session identifier is invalid.
		/// </summary>
		[XmlEnum(Name = "-123009")]
		InvalidSessionId = -123009,

		/// <summary>
		/// Not connected to a server.
		/// </summary>
		[XmlEnum(Name = "-123010")]
		NotConnectedToServer = -123010,

		/// <summary>
		/// HTTP not connect or time out.
		/// </summary>
		[XmlEnum(Name = "-123011")]
		ServerNotResponding = -123011,

		/// <summary>
		/// The server is refusing to accept additional jobs.
		/// </summary>
		[XmlEnum(Name = "-123012")]
		ServerNotAcceptingRequests = -123012,

		/// <summary>
		/// The specified file name is invalid.
		/// </summary>
		[XmlEnum(Name = "-123013")]
		InvalidFileName = -123013,

		/// <summary>
		/// The maximum file size has been exceeded.
		/// </summary>
		[XmlEnum(Name = "-123014")]
		MaxFileSize = -123014,

		/// <summary>
		/// Unable to write the job results.
		/// </summary>
		[XmlEnum(Name = "-123015")]
		CannotWriteJobResults = -123015,

		/// <summary>
		/// No file has been specified for the upload.
		/// </summary>
		[XmlEnum(Name = "-123016")]
		NoFileSpecifiedForUpload = -123016,

		/// <summary>
		/// No file is available to be downloaded.
		/// </summary>
		[XmlEnum(Name = "-123017")]
		NoFileAvailableToDownload = -123017,

		/// <summary>
		/// Too many files have been specified for upload.
		/// </summary>
		[XmlEnum(Name = "-123018")]
		TooManyFilesSpecifiedForUpload = -123018,

		/// <summary>
		/// The job state is invalid for the file upload.
		/// </summary>
		[XmlEnum(Name = "-123019")]
		BadJobStateForFileUpload = -123019,

		/// <summary>
		/// The job state is invalid for the file download.
		/// </summary>
		[XmlEnum(Name = "-123020")]
		BadJobStateForFileDownload = -123020,

		/// <summary>
		/// No work available for the worker identifier.
		/// </summary>
		[XmlEnum(Name = "-123021")]
		NoWorkForWorkerId = -123021,

		/// <summary>
		/// An invalid worker state transition has been attempted.
		/// </summary>
		[XmlEnum(Name = "-123022")]
		InvalidWorkerStateTransition = -123022,

		/// <summary>
		/// An expected uploaded file is missing.
		/// </summary>
		[XmlEnum(Name = "-123023")]
		MissingExpectedUploadedFile = -123023,

		/// <summary>
		/// A response buffer was too small to hold the result.
		/// </summary>
		[XmlEnum(Name = "-123024")]
		BufferTooSmall = -123024,

		/// <summary>
		/// A list was too long for the response buffer.
		/// </summary>
		[XmlEnum(Name = "-123025")]
		ListTooLong = -123025,

		/// <summary>
		/// An error occurred writing to disk.
		/// </summary>
		[XmlEnum(Name = "-123026")]
		ErrorWritingToDisk = -123026,

		/// <summary>
		/// The nifarm.users file could not be found.
		/// </summary>
		[XmlEnum(Name = "-123027")]
		NIFarmUsersFileNotFound = -123027,

		/// <summary>
		/// The nifarm.preference file could not be found.
		/// </summary>
		[XmlEnum(Name = "-123028")]
		NIFarmPreferenceFileNotFound = -123028,

		/// <summary>
		/// Client's protocol is invalid.
		/// </summary>
		[XmlEnum(Name = "-123029")]
		InvalidClientProtocol = -123029,

		/// <summary>
		/// The nifarm.groups file could not be found.
		/// </summary>
		[XmlEnum(Name = "-123030")]
		NIFarmGroupsFileNotFound = -123030,

		/// <summary>
		/// The user does not have the required access level to make this request.
		/// </summary>
		[XmlEnum(Name = "-123031")]
		AccessDenied = -123031,

		/// <summary>
		/// We don't recognize the vendor id.
		/// </summary>
		[XmlEnum(Name = "-123032")]
		InvalidVendorId = -123032,

		/// <summary>
		/// We don't recognize the product id.
		/// </summary>
		[XmlEnum(Name = "-123033")]
		InvalidProductId = -123033,

		/// <summary>
		/// Authentication information not specified.
		/// </summary>
		[XmlEnum(Name = "-123034")]
		AuthenticationInfoNotSpecified = -123034,

		/// <summary>
		/// The farm server could not be started.
		/// </summary>
		[XmlEnum(Name = "-123035")]
		InitializationFailed = -123035,

		/// <summary>
		/// The specified hostname is invalid.
		/// </summary>
		[XmlEnum(Name = "-123036")]
		InvalidHostname = -123036,

		/// <summary>
		/// The username is invalid.
		/// </summary>
		[XmlEnum(Name = "-123037")]
		InvalidUsername = -123037,

		/// <summary>
		/// The password is invalid.
		/// </summary>
		[XmlEnum(Name = "-123038")]
		InvalidPassword = -123038,

		/// <summary>
		/// NIDot service is either stopped or not installed.
		/// </summary>
		[XmlEnum(Name = "-123039")]
		NiDotServiceNotAvailable = -123039,

		/// <summary>
		/// NIDot service is in maintenance mode.
		/// </summary>
		[XmlEnum(Name = "-123040")]
		NiDotServiceInMaintenance = -123040,

		/// <summary>
		/// Property name was invalid.
		/// </summary>
		[XmlEnum(Name = "-123041")]
		InvalidPropertyName = -123041,

		/// <summary>
		/// Property parameter was invalid.
		/// </summary>
		[XmlEnum(Name = "-123042")]
		InvalidPropertyParameter = -123042,

		/// <summary>
		/// Conversion between specified data type to subject property value type is not possible.
		/// </summary>
		[XmlEnum(Name = "-123043")]
		CannotConvertToPropertyValue = -123043,

		/// <summary>
		/// Property value cannot be written when worker is in working state(e.g. ReadyToWork, Offline...)
		/// </summary>
		[XmlEnum(Name = "-123044")]
		CannotWritePropertyWhileWorking = -123044,

		/// <summary>
		/// Client's version is too old.
		/// </summary>
		[XmlEnum(Name = "-123045")]
		IncompatibleVersionClientTooOld = -123045,

		/// <summary>
		/// Client's version is too new.
		/// </summary>
		[XmlEnum(Name = "-123046")]
		IncompatibleVersionClientTooNew = -123046,

		/// <summary>
		/// The logged in user is not member of the capability.
		/// </summary>
		[XmlEnum(Name = "-123047")]
		UserNotMemberOfCapability = -123047,

		/// <summary>
		/// No worker is ready to work.
		/// </summary>
		[XmlEnum(Name = "-123048")]
		NoWorkerIsReadyToWork = -123048,

		/// <summary>
		/// The nifarm.authenticationType file could not be found.
		/// </summary>
		[XmlEnum(Name = "-123049")]
		NIFarmAuthenticationTypeNotFound = -123049,

		/// <summary>
		/// Server license is invalid or not properly installed.
		/// </summary>
		[XmlEnum(Name = "-123050")]
		NotLicensedToPerformOperation = -123050,

		/// <summary>
		/// Property attempting to be written to is tagged as read-only.
		/// </summary>
		[XmlEnum(Name = "-123051")]
		CannotWriteToReadOnlyProperty = -123051,

		/// <summary>
		/// Job status limit reached.
		/// </summary>
		[XmlEnum(Name = "-123052")]
		JobStatusLimitReached = -123052,

		/// <summary>
		/// Job state cannot be set to the requested value.
		/// </summary>
		[XmlEnum(Name = "-123053")]
		InvalidJobStateTransition = -123053,

		/// <summary>
		/// The installed licenses don't allow so many compilations.
		/// </summary>
		[XmlEnum (Name = "-123054")]
		CompilationLicenseLimitReached = -123054,

		// last accessible internal error code
		/// <summary>
		/// The last error.
		/// </summary>
		[XmlEnum(Name = "-123199")]
		LastError = -123199,

		// general internal errors (serious) - obscured from user
		/// <summary>
		/// An internal error occurred.
		/// </summary>
		[XmlEnum(Name = "-123200")]
		InternalError = -123200,

		/// <summary>
		/// Server has insufficient resources.
		/// </summary>
		[XmlEnum(Name = "-123201")]
		ServerInsufficientResources = -123201,

		/// <summary>
		/// Client has insufficient resources.
		/// </summary>
		[XmlEnum(Name = "-123202")]
		ClientInsufficientResources = -123202,

		/// <summary>
		/// Invalid argument regardless of whether it came from client code or internal code.
		/// </summary>
		[XmlEnum(Name = "-123203")]
		BadArgument = -123203,

		/// <summary>
		/// Client sent an invalid argument to a non-client function.
		/// </summary>
		[XmlEnum(Name = "-123204")]
		ClientBadArgument = -123204,

		/// <summary>
		/// Server sent an invalid argument to a client function.
		/// </summary>
		[XmlEnum(Name = "-123205")]
		ServerBadArgument = -123205,

		/// <summary>
		/// Server received data from Client it thought was invalid.
		/// </summary>
		[XmlEnum(Name = "-123206")]
		ServerBadData = -123206,

		/// <summary>
		/// Server who can't find the requested userId.
		/// </summary>
		[XmlEnum(Name = "-123207")]
		InvalidUserId = -123207,

		/// <summary>
		/// MyPropertyList stack type not handled.
		/// </summary>
		[XmlEnum(Name = "-123208")]
		BadPropertyTypeLogic = -123208,

		/// <summary>
		/// CName::ValueMap things aren't right.
		/// </summary>
		[XmlEnum(Name = "-123209")]
		BadKeyNameForNameValueMap = -123209,

		/// <summary>
		/// An internal/undefined error occurred in the Service or connectio to the Service.
		/// </summary>
		[XmlEnum(Name = "-123398")]
		InternalUndefinedError = -123398,

		/// <summary>
		/// The last <see cref="InternalError"/>
		/// </summary>
		[XmlEnum(Name = "-123399")]
		LastInternalError = -123399
	}
} //NationalInstruments.WebConfiguration.Model.CompileFarm
