/*
 * Represents one trip in a list. It copies the trip's identifiers, status, schedule and upload
 * flags, plus the representative user's name and id, into notifying properties for binding. The
 * source trip model is kept in Trip. UpdateFrom lets an existing row take over another row's
 * displayed values in place.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class TripItemViewModel : BaseItemViewModel
    {
        private int _id;
        private string _offlineableId;
        private string _personName;
        private DateTime _date;
        private string _status;
        private bool _shouldCreate;
        private int _personId;
        private bool _isUploaded;
        private DateTime _tripStartedAtScheduled;
        private LvTrip _trip;
        private bool _isCreatingTrip;

        public TripItemViewModel(LvTrip trip, WpUser representativeUser)
        {
            // Both trip and representativeUser are dereferenced directly and must be non-null.
            Id = trip.Id;
            OfflineableId = trip.OfflineableId;
            PersonName = representativeUser.GetFullName();
            // Date holds the scheduled start converted to local time for display, while
            // TripStartedAtScheduled keeps the value as stored. ToLocalTime treats a value of
            // unspecified kind as UTC.
            Date = trip.StartedAtScheduled.ToLocalTime();
            Status = trip.Status;
            PersonId = representativeUser.Id;
            IsUploaded = trip.IsUploaded;
            ShouldCreate = trip.ShouldCreate;
            TripStartedAtScheduled = trip.StartedAtScheduled;
            Trip = trip;
        }

        public int Id
        {
            get => _id; 
            set
            {
                if (_id == value)
                    return;
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

	    public string OfflineableId
	    {
		    get => _offlineableId;
		    set
		    {
			    if (string.Equals(_offlineableId, value))
				    return;
			    _offlineableId = value;
			    RaisePropertyChanged(() => OfflineableId);
		    }
	    }

	    public string PersonName
        {
            get => _personName;
            set
            {
                if (string.Equals(_personName, value))
                    return;
                _personName = value;
                RaisePropertyChanged(() => PersonName);
            }
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                if (Equals(_date, value))
                    return;
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value))
                    return;
                _status = value;
                RaisePropertyChanged(() => StatusString);
                RaisePropertyChanged(() => Status);
            }
        }

        /// <summary>
        /// Humanize turns an identifier-style status into readable words, for example
        /// "pending_review" into "pending review".
        /// </summary>
        public string StatusString => Status.Humanize();

	    public bool ShouldCreate
	    {
		    get => _shouldCreate;
		    set
		    {
			    if (_shouldCreate == value)
				    return;
			    _shouldCreate = value;
			    RaisePropertyChanged(() => ShouldCreate);
		    }
	    }

	    public int PersonId
	    {
		    get => _personId;
		    set
		    {
			    if (_personId == value)
				    return;
			    _personId = value;
			    RaisePropertyChanged(() => PersonIdString);
			    RaisePropertyChanged(() => PersonId);
		    }
	    }

	    public string PersonIdString => PersonId.ToString();

	    public bool IsUploaded
	    {
		    get => _isUploaded;
		    set
		    {
			    if (_isUploaded == value)
				    return;
			    _isUploaded = value;
			    RaisePropertyChanged(() => IsUploaded);
		    }
	    }

	    public DateTime TripStartedAtScheduled
	    {
		    get => _tripStartedAtScheduled;
		    set
		    {
			    if (Equals(_tripStartedAtScheduled, value))
				    return;
			    _tripStartedAtScheduled = value;
			    RaisePropertyChanged(() => TripStartedAtScheduled);
		    }
	    }

	    public LvTrip Trip
	    {
		    get => _trip;
		    set
		    {
			    if (Equals(_trip, value))
				    return;
			    _trip = value;
			    RaisePropertyChanged(() => Trip);
		    }
	    }

	    /// <summary>
	    /// Starts false. Neither the constructor nor UpdateFrom sets it.
	    /// </summary>
	    public bool IsCreatingTrip
	    {
		    get => _isCreatingTrip;
		    set
		    {
			    if (_isCreatingTrip == value)
				    return;
			    _isCreatingTrip = value;
			    RaisePropertyChanged(() => IsCreatingTrip);
		    }
	    }
	    /// <summary>
	    /// Copies eight displayed fields through their setters, so only values that actually differ
	    /// raise change notifications. TripStartedAtScheduled, Trip and IsCreatingTrip keep this
	    /// instance's own values.
	    /// </summary>
	    public void UpdateFrom(TripItemViewModel itemViewModel)
	    {
		    Id = itemViewModel.Id;
		    OfflineableId = itemViewModel.OfflineableId;
		    PersonName = itemViewModel.PersonName;
		    Date = itemViewModel.Date;
		    Status = itemViewModel.Status;
		    PersonId = itemViewModel.PersonId;
		    IsUploaded = itemViewModel.IsUploaded;
		    ShouldCreate = itemViewModel.ShouldCreate;
	    }
    }
}
