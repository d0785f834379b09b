/*
 * Serves as a pass-through launcher: a subclass names the real activity through GetActivityType.
 * OnCreate validates that type, starts it as a new task without a transition animation, hands its
 * own launching intent to EvbeDorApplication, marks the start as automatic and finishes at once.
 * The other lifecycle overrides only log.
 */
using System;
using Android.App;
using Android.Content;
using ObsaTix;
using AndroidLogger;
using Android.OS;

namespace ObsaTix
{
	public abstract class EvbeDorAutoStartActivity : Activity
	{

		protected override void OnCreate(Bundle savedInstanceState)
		{
            LogConf.LogLifeCycles.D("AutoStartActivity OnCreate " + GetHashCode());
			base.OnCreate(savedInstanceState);

			// A null type, or one that is not an Activity subclass, throws before anything is
			// started.
			Type activityType = GetActivityType();
			if ( activityType == null)
			{
				throw new NullReferenceException("EvbeDorAutoStartActivity GetActivityType returned null");
			}
			if (!activityType.IsSubclassOf(typeof(Activity)))
			{
				throw new InvalidCastException(string.Format("EvbeDorAutoStartActivity must return Type of an Activity. Actually returned {0}", activityType));
			}

			Intent mainActivityIntent = new Intent(this, activityType);
			mainActivityIntent.SetFlags(ActivityFlags.NewTask);
			StartActivity(mainActivityIntent);
			OverridePendingTransition(0, 0);
			(Application as EvbeDorApplication)?.OnNewNfcIntent(this.Intent);
            (Application as EvbeDorApplication)?.NotifyAutoStart();
			// If Application is not an EvbeDorApplication, both calls above are skipped.
			// Otherwise, when OnNewNfcIntent synchronously reports an unrecognized tag and sets
			// Disconnected, NotifyAutoStart then overwrites that status with AutoStart.
			Finish();
		}



		public abstract Type GetActivityType();
		

		protected override void OnResume()
		{
			LogConf.LogLifeCycles.D("AutoStartActivity OnResume "+ GetHashCode());
			base.OnResume();
		}

		protected override void OnPause()
		{
			LogConf.LogLifeCycles.D("AutoStartActivity OnPause " + GetHashCode());
			base.OnPause();
		}

		protected override void OnDestroy()
		{
			LogConf.LogLifeCycles.D("AutoStartActivity OnDestroy " + GetHashCode());
			base.OnDestroy();
		}

		protected override void OnStop()
		{
			LogConf.LogLifeCycles.D("AutoStartActivity OnStop " + GetHashCode());
			base.OnStop();
		}
	}
}
