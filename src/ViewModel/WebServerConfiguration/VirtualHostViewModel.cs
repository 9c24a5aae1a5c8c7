using System.Globalization;

namespace NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration
{
	/// <summary>
	/// Represents a view model for <see cref="NationalInstruments.WebServerConfiguration.VirtualHost"/>.
	/// </summary>
	public class VirtualHostViewModel
	{
		/// <summary>
		/// Gets an empty <see cref="VirtualHostViewModel"/> to use as a "New Server" view, which allows serving
		/// on all network interfaces.
		/// </summary>
		public static readonly VirtualHostViewModel Empty = new VirtualHostViewModel();

		/// <summary>
		/// Chains to the public constructor with a null model, so every getter falls back to its
		/// default and every setter that checks the model does nothing.
		/// </summary>
		private VirtualHostViewModel()
			: this(null)
		{
			// Set after the chained constructor runs; CanEditListen and CanEditIp read this flag
			// to keep the shared Empty instance read-only.
			IsEmptyInstance = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VirtualHostViewModel"/> class.
		/// </summary>
		/// <param name="model">Model instance with which to initialize the new instance.</param>
		public VirtualHostViewModel(NationalInstruments.WebServerConfiguration.VirtualHost model)
		{
			Model = model;
			// The setter is a no-op here because ListenOnAllInterfaces reads straight from the
			// model, so this assignment has no effect on state.
			ListenOnAllInterfaces = model?.ListenOnAllInterfaces ?? false;
			// Port is kept as text so the view can hold whatever the user typed; it only resyncs
			// with the model through SetPort. With a null model it starts as an empty string.
			Port = Model?.Port.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
		}

		private bool IsEmptyInstance { get; }

		/// <summary>
		/// Gets the underlying model instance.
		/// </summary>
		public NationalInstruments.WebServerConfiguration.VirtualHost Model { get; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public virtual string Name
		{
			get { return Model?.Name ?? string.Empty; }
			set
			{
				if (Model != null)
					Model.Name = value;
			}
		}

		#region Listen

		/// <summary>
		/// Gets whether <see cref="ListenOnAllInterfaces"/> can be set.
		/// </summary>
		public virtual bool CanEditListen { get { return !IsEmptyInstance; } }

		/// <summary>
		/// Gets or sets whether the host should listen on all network interfaces. <see cref="ListenOnAllInterfaces"/> can always be set if
		/// the current view model instance was constructed with a non-null and non-empty-instance model, regardless of the current <see cref="SslEnabled"/>
		/// value for that model.
		/// </summary>
		/// <remarks>
		/// Recommended use of this property is to check whether <see cref="CanEditListen"/> is true before setting it, just to encapsulate
		/// checking for any ancilliary conditions.
		/// </remarks>
		public virtual bool ListenOnAllInterfaces
		{
			get { return Model?.ListenOnAllInterfaces ?? false; }
			set
			{
				// Skips the write when the value is unchanged, so the model sees only real
				// changes.
				if (Model != null && CanEditListen && ListenOnAllInterfaces != value)
					Model.ListenOnAllInterfaces = value;
			}
		}
		#endregion
		#region SSL

		/// <summary>
		/// Gets whether <see cref="SslEnabled"/> can be set.
		/// </summary>
		public virtual bool CanEditSslEnabled { get { return Model?.CanToggleSSLEnabled ?? false; } }

		/// <summary>
		/// Gets or sets whether the host should use SSL when it services requests.
		/// </summary>
		/// <remarks>
		/// Recommended use of this property is to check whether <see cref="CanEditSslEnabled"/> is true before setting it, just to encapsulate
		/// checking for any ancilliary conditions.
		/// </remarks>
		public virtual bool SslEnabled
		{
			get { return Model?.SSLEnabled ?? false; }
			set
			{
				// CanEditSslEnabled is false when the model is null, so Model is never
				// dereferenced here without a model.
				if (CanEditSslEnabled && SslEnabled != value)
					Model.SSLEnabled = value;
			}
		}
		#endregion
		#region IPAddress

		/// <summary>
		/// Gets whether <see cref="IpAddress"/> can be set.
		/// </summary>
		public virtual bool CanEditIp { get { return !IsEmptyInstance && !ListenOnAllInterfaces; } }

		/// <summary>
		/// Gets or sets the IP address.
		/// </summary>
		/// <remarks>
		/// Recommended use of this property is to check whether <see cref="CanEditIp"/> is true before setting it, just to encapsulate
		/// checking for any ancilliary conditions.
		/// </remarks>
		public virtual string IpAddress
		{
			get { return Model?.Ip ?? string.Empty; }
			set
			{
				// Turning on ListenOnAllInterfaces makes CanEditIp false, so the IP can only be
				// written while listening on one interface.
				if (Model != null && CanEditIp)
					Model.Ip = value;
			}
		}
		#endregion
		#region Port

		/// <summary>
		/// Gets whether <see cref="Port"/> can be set.
		/// </summary>
		public virtual bool CanEditPort { get { return Model != null; } }

		/// <summary>
		/// Gets or sets the port. The valid range is 1 to 65535. The well-known ports (0 to 1023) can only be in use by one
		/// process, and process-specific port numbers (1024 to 65535) can only be in use by one process per IP address in use.
		/// </summary>
		/// <remarks>
		/// Recommended use of this property is to check whether <see cref="CanEditPort"/> is true before setting it, just to encapsulate
		/// checking for any ancilliary conditions.
		/// </remarks>
		public virtual string Port { get; set; }

		/// <summary>
		/// Sets <see cref="VirtualHostViewModel.Port"/> to the provided value.
		/// </summary>
		/// <param name="newPort">Port to be set in the underlying model.</param>
		public virtual void SetPort(int newPort)
		{
			if (CanEditPort)
			{
				// The model may reject the value by throwing; the page's update wrapper maps the
				// exception to an error dialog.
				Model.Port = newPort;
				// Reads the port back from the model instead of formatting newPort, so the text
				// shows whatever the model stored, for example 8080 as "8080".
				Port = Model.Port.ToString(CultureInfo.InvariantCulture);
			}
		}
		#endregion
		#region Certificate

		/// <summary>
		/// Gets whether <see cref="CertificateId"/> can be set.
		/// </summary>
		public virtual bool CanEditCertificate { get { return SslEnabled && Model.SSLInstalled; } }

		/// <summary>
		/// Gets the certificate identifier. If null, then -1 is returned.
		/// </summary>
		public virtual int CertificateId
		{
			// Returns -1 when there is no model or no certificate, so callers can treat any
			// negative id as "none".
			get { return Model?.Certificate?.HandleNumber ?? -1; }
		}

		/// <summary>
		/// Sets <see cref="VirtualHostViewModel.Model"/>.<see cref="NationalInstruments.WebServerConfiguration.VirtualHost.Certificate"/>
		/// to the provided value.
		/// </summary>
		/// <param name="certificate">Certificate to be set in the underlying model.</param>
		/// <remarks>
		/// Suggested usage of this method is to check <see cref="CanEditCertificate"/>.
		/// <para/>
		/// The <see cref="Certificate"/> can be updated from the Securty &amp; Licensing -> Certificates page.
		/// It is updated when a certificate is associated with the server or when the certificate is updated.
		/// </remarks>
		public virtual void SetCertificate(NationalInstruments.WebServerConfiguration.Certificate certificate)
		{
			// CanEditCertificate reads Model.SSLInstalled only after SslEnabled is true, and
			// SslEnabled is false with a null model, so the short-circuit avoids a null
			// dereference.
			if (CanEditCertificate)
				Model.Certificate = certificate;
		}
		#endregion
	}
}
