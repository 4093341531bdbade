namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using MvvmCross.Navigation;
    using Plugin.Media.Abstractions;
    using Xamarin.Forms;

    using Alvevo.Arclight.Base.Core.Models.Tasks;
    using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Resources;
    using Alvevo.Arclight.Base.Core.Services;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

    /// <summary>
    /// View model of <see cref="Views.ReportForwardStockMvxPage"/>
    /// </summary>
    /// <seealso cref="Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel{Alvevo.Arclight.Base.Core.ViewModels.Parameters.ReportForwardStockParameter, Alvevo.Arclight.Base.Core.Models.Tasks.ReportForwardStockTask}" />
    public class ReportForwardStockViewModel : BaseViewModel<ReportForwardStockParameter, ReportForwardStockTask>
    {
        private readonly ITaskRepository _taskRepository;

        private readonly ICameraService _camera;

        private MediaFile? currentImageFile;

        private bool isBusy;

        private decimal? percentage;

        private int? previousImageId;

        private string? previousImageUrl;
#nullable enable annotations
        private string? previousImageFilePath;
#nullable restore

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportForwardStockViewModel"/> class.
        /// </summary>
        /// <param name="taskRepository">The task repository.</param>
        /// <param name="camera">The camera.</param>
        public ReportForwardStockViewModel(ITaskRepository taskRepository, ICameraService camera)
        {
            this._taskRepository = taskRepository;
            this._camera = camera;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can save.
        /// </summary>
        /// <value><c>true</c> if this instance can save; otherwise, <c>false</c>.</value>
        public bool CanSave => !this.IsBusy && this.HasImage;

        /// <summary>
        /// Gets a value indicating whether this instance has image.
        /// </summary>
        /// <value><c>true</c> if this instance has image; otherwise, <c>false</c>.</value>
        public bool HasImage => this.HasCurrentImage || this.HasPreviousOnlineImage || this.HasPreviousLocalImage;

        /// <summary>
        /// Gets a value indicating whether this instance has current image.
        /// </summary>
        /// <value><c>true</c> if this instance has current image; otherwise, <c>false</c>.</value>
        public bool HasCurrentImage => this.CurrentImageFile != null;

        /// <summary>
        /// Gets a value indicating whether this instance has previous image.
        /// </summary>
        /// <value><c>true</c> if this instance has previous image; otherwise, <c>false</c>.</value>
        public bool HasPreviousOnlineImage => !string.IsNullOrWhiteSpace(this.PreviousImageUrl);

        /// <summary>
        /// Gets a value indicating whether this instance has previous image.
        /// </summary>
        /// <value><c>true</c> if this instance has previous image; otherwise, <c>false</c>.</value>
        public bool HasPreviousLocalImage => !string.IsNullOrWhiteSpace(this.PreviousImageFilePath);

        /// <summary>
        /// Gets or sets the current image file.
        /// </summary>
        /// <value>The current image file.</value>
        public MediaFile? CurrentImageFile
        {
            get => this.currentImageFile;
            set
            {
                // Each derived flag is raised by hand, so any new property that reads
                // CurrentImageFile must be added to this list or bindings will show stale values.
                if (Equals(this.currentImageFile, value))
                {
                    return;
                }

                this.currentImageFile = value;
                this.RaisePropertyChanged(nameof(this.HasCurrentImage));
                this.RaisePropertyChanged(nameof(this.HasImage));
                this.RaisePropertyChanged(nameof(this.CanSave));
                // Raising SaveCommand makes bindings fetch a new Command, whose CanExecute then
                // reads the current CanSave.
                this.RaisePropertyChanged(nameof(this.SaveCommand));
                this.RaisePropertyChanged(nameof(this.IsCurrentImageVisible));
                this.RaisePropertyChanged(nameof(this.IsPreviousOnlineImageVisible));
                this.RaisePropertyChanged(nameof(this.IsPreviousLocalImageVisible));
                this.RaisePropertyChanged(nameof(this.CurrentImageFilePath));
                this.RaisePropertyChanged(nameof(this.CurrentImageFile));
            }
        }

        /// <summary>
        /// Gets the current image file path.
        /// </summary>
        /// <value>The current image file path.</value>
        public string? CurrentImageFilePath => this.CurrentImageFile?.Path;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get => this.isBusy;
            set
            {
                if (this.isBusy == value)
                {
                    return;
                }

                this.isBusy = value;
                this.RaisePropertyChanged(nameof(this.CanSave));
                this.RaisePropertyChanged(nameof(this.SaveCommand));
                this.RaisePropertyChanged(nameof(this.IsBusy));
            }
        }

        /// <summary>
        /// Gets or sets the percentage.
        /// </summary>
        /// <value>The percentage.</value>
        public decimal? Percentage
        {
            get => this.percentage;
            set
            {
                if (Equals(this.percentage, value))
                {
                    return;
                }

                this.percentage = value;
                this.RaisePropertyChanged(nameof(this.Percentage));
            }
        }

        /// <summary>
        /// Gets or sets the previous image identifier.
        /// </summary>
        /// <value>The previous image identifier.</value>
        public int? PreviousImageId
        {
            get => this.previousImageId;
            set
            {
                if (Equals(this.previousImageId, value))
                {
                    return;
                }

                this.previousImageId = value;
                this.RaisePropertyChanged(nameof(this.PreviousImageId));
            }
        }

        /// <summary>
        /// Gets or sets the previous image URL.
        /// </summary>
        /// <value>The previous image URL.</value>
        public string? PreviousImageUrl
        {
            get => this.previousImageUrl;
            set
            {
                if (string.Equals(this.previousImageUrl, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.previousImageUrl = value;
                this.RaisePropertyChanged(nameof(this.HasPreviousOnlineImage));
                this.RaisePropertyChanged(nameof(this.HasImage));
                this.RaisePropertyChanged(nameof(this.CanSave));
                this.RaisePropertyChanged(nameof(this.SaveCommand));
                this.RaisePropertyChanged(nameof(this.IsPreviousOnlineImageVisible));
                this.RaisePropertyChanged(nameof(this.PreviousImageUrl));
            }
        }

#nullable enable annotations

        /// <summary>
        /// Gets or sets the previous image path.
        /// </summary>
        /// <value>The previous image path.</value>
        public string? PreviousImageFilePath
        {
            get => this.previousImageFilePath;
            set
            {
                if (string.Equals(this.previousImageFilePath, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.previousImageFilePath = value;
                this.RaisePropertyChanged(nameof(this.HasPreviousLocalImage));
                this.RaisePropertyChanged(nameof(this.HasImage));
                this.RaisePropertyChanged(nameof(this.CanSave));
                this.RaisePropertyChanged(nameof(this.SaveCommand));
                // Setting the local path also changes whether the online image is visible, because
                // the local image takes priority over it.
                this.RaisePropertyChanged(nameof(this.IsPreviousOnlineImageVisible));
                this.RaisePropertyChanged(nameof(this.IsPreviousLocalImageVisible));
                this.RaisePropertyChanged(nameof(this.PreviousImageFilePath));
            }
        }
#nullable restore

        /// <summary>
        /// Gets a value indicating whether this instance is current image visible.
        /// </summary>
        /// <value><c>true</c> if this instance is current image visible; otherwise, <c>false</c>.</value>
        public bool IsCurrentImageVisible => this.HasCurrentImage;

        /// <summary>
        /// Gets a value indicating whether this instance is previous image visible.
        /// </summary>
        /// <value><c>true</c> if this instance is previous image visible; otherwise, <c>false</c>.</value>
        public bool IsPreviousOnlineImageVisible =>
            !this.HasCurrentImage && !this.HasPreviousLocalImage && this.HasPreviousOnlineImage;

        /// <summary>
        /// Gets a value indicating whether this instance is previous image visible.
        /// </summary>
        /// <value><c>true</c> if this instance is previous image visible; otherwise, <c>false</c>.</value>
        public bool IsPreviousLocalImageVisible => !this.HasCurrentImage && this.HasPreviousLocalImage;

        #region Title Method

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title =>
            this.InitialParameter?.Title ?? AppResource.ReportForwardStock;

        #endregion

        #region Command Methods

        /// <summary>
        /// Gets the save command.
        /// </summary>
        /// <value>The save command.</value>
        public ICommand SaveCommand => new Command(
            async () =>
                {
                    await this.SaveAsync();
                },
            () => this.CanSave);

        private async Task SaveAsync()
        {
            // The new photo wins; otherwise the previous local file path is reused. If neither
            // exists the path stays null and only the URL identifies the image.
            var finalImagePath = this.CurrentImageFile?.Path;

            if (string.IsNullOrEmpty(finalImagePath) && !string.IsNullOrEmpty(this.PreviousImageFilePath))
            {
                finalImagePath = this.PreviousImageFilePath;
            }

            // The previous image id and URL are always carried over, even when a new photo
            // replaces the file path, so the result is tied to the earlier image record.
            var task = new ReportForwardStockTask
                           {
#nullable enable
                               Image = new WpTaskDataImage
                                           {
                                               Id = this.PreviousImageId.GetValueOrDefault(),
                                               ImageFilePath = finalImagePath,
                                               ImageUrl = this.PreviousImageUrl
                                           },
                               Percentage = this.Percentage
#nullable enable
                           };

            // The result goes back to the caller through Close; nothing is posted from this
            // screen.
            await this.Navigation.Close(this, task);
        }

        /// <summary>
        /// Gets the take photo command.
        /// </summary>
        /// <value>
        /// The take photo command.
        /// </value>
        public ICommand TakePhotoCommand => new Command(async () =>
        {
            await this.TakePhotoAsync();
        });

        /// <summary>
        /// Takes the photo asynchronous.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        private async Task TakePhotoAsync()
        {
            // Guards against opening the camera twice from repeated taps.
            await this.EnsureSingleNavigationAsync(
                async () =>
                    {
                        MediaFile file = await this._camera.TakePhotoAsync();
                        // A cancelled capture returns null or an empty path and keeps the existing
                        // image.
                        if (file != null && !string.IsNullOrEmpty(file.Path))
                            this.CurrentImageFile = file;
                    });
        }

#endregion

#region Initialize Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public override Task Initialize()
        {
            // Checking for concurrent logins is turned off for this screen.
            this.IsCheckConcurrentLoginDisabled = true;

            this.RunInBackground(
                () =>
                    {
                        // Prefills from the history of share-of-shelf tasks for this user and
                        // visit day; the first entry in repository order is used.
                        var tasks = this._taskRepository.GetTaskHistory(
                            Session.Supplier,
                            Session.CurrentUser.Id,
                            this.InitialParameter.UserId,
                            this.InitialParameter.IsUserToVisit,
                            this.InitialParameter.VisitDate.Date,
                            taskType: "report_stock_share_of_shelf");

                        // With no history, the fields stay empty and Save stays disabled until a
                        // photo is taken.
                        if (tasks == null)
                        {
                            return;
                        }

                        // An empty list gives null for each field; an entry whose TaskData,
                        // StockShareOfShelf or Image is null would throw here.
                        this.PreviousImageId = tasks.FirstOrDefault()?.TaskData.StockShareOfShelf.Image.Id;
                        this.PreviousImageUrl = tasks.FirstOrDefault()?.TaskData.StockShareOfShelf.Image.ImageUrl;
                        this.PreviousImageFilePath = tasks.FirstOrDefault()?.TaskData.StockShareOfShelf.Image.ImageFilePath;

                        this.Percentage = tasks.FirstOrDefault()?.TaskData.StockShareOfShelf.Percentage;
                    });

            return Task.CompletedTask;
        }

#endregion
    }
}
