/*
 * Tracks whether the module's license is held. The constructor starts consuming the product
 * license and subscribes to application events, and each value the license stream pushes sets the
 * flag and raises LicenseCapturedChanged. A stream error instead loads license info through the
 * nested Loader, which turns the info stream into a task. An unload event releases the license and
 * drops the event subscription, and an online event repeats the constructor's subscriptions while
 * no license is held.
 */
using Ascon.Pilot.SDK;
using System;

namespace Valvofen.Client.Base
{
	public class LicenseChecker : IObserver<bool>, IHandle<UnloadedEventArgs>, IHandle<OnlineEventArgs>
	{
		public delegate void LicenseCapturedChangedEventHandler();

		private const int PRODUCT_ID = 621; // Идентификатор модуля в сервисе лицензий

		private readonly ILicenseManager _licenseManager;
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Volatile so that IsLicenseCaptured, read on other threads, sees the value OnNext last
		/// wrote.
		/// </summary>
		private volatile bool _isLicenseCaptured;

		private ILicenseInfo _licenseInfo;

		public event LicenseCapturedChangedEventHandler LicenseCapturedChanged;

		public bool IsLicenseCaptured => _isLicenseCaptured;

		public LicenseChecker(ILicenseManager licenseManager, IEventAggregator eventAggregator)
		{
			_licenseManager = licenseManager;
			_eventAggregator = eventAggregator;

			_licenseManager.Consume(PRODUCT_ID).Subscribe(this);
			_eventAggregator.Subscribe(this);
		}

		public void OnNext(bool value)
		{
			_isLicenseCaptured = value;
			OnLicenseCapturedChanged();
		}

		public async void OnError(Exception error)
		{
			_licenseInfo = await new Loader().LoadLicenseInfo(_licenseManager);
		}

		public void OnCompleted()
		{
			// Do nothing
		}

		public void Handle(UnloadedEventArgs message)
		{
			_licenseManager.Release(PRODUCT_ID);
			_eventAggregator.Unsubscribe(this);
		}

		public void Handle(OnlineEventArgs message)
		{
			// Coming online does nothing once a license is held, so consuming is repeated only
			// while the last pushed value was false or none has arrived yet.
			if (_isLicenseCaptured)
			{
				return;
			}

			_licenseManager.Consume(PRODUCT_ID).Subscribe(this);
			_eventAggregator.Subscribe(this);
		}

		protected virtual void OnLicenseCapturedChanged()
		{
			LicenseCapturedChanged?.Invoke();
		}

		/// <summary>
		/// Wraps one LoadLicenseInfo subscription in a task: the first info value completes it, and
		/// an error completes it with null rather than faulting it, so the await in OnError does
		/// not rethrow a stream error.
		/// </summary>
		private class Loader : IObserver<ILicenseInfo>
		{
			private System.Threading.Tasks.TaskCompletionSource<ILicenseInfo> _taskCompletion;

			private IDisposable _licenseInfoObserver;

			public System.Threading.Tasks.Task<ILicenseInfo> LoadLicenseInfo(ILicenseManager licenseManager)
			{
				_taskCompletion = new System.Threading.Tasks.TaskCompletionSource<ILicenseInfo>();
				_licenseInfoObserver = licenseManager.LoadLicenseInfo(PRODUCT_ID).Subscribe(this);

				return _taskCompletion.Task;
			}

			public void OnNext(ILicenseInfo licenseInfo)
			{
				_taskCompletion.TrySetResult(licenseInfo);
			}

			public void OnError(Exception error)
			{
				_taskCompletion.TrySetResult(null);
			}

			public void OnCompleted()
			{
				_licenseInfoObserver.Dispose();
			}
		}
	}
}
