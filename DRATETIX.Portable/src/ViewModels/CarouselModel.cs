namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Carousel model.
    /// </summary>
    public class CarouselModel
    {
        private string image;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DRATETIX.Portable.ViewModels.CarouselModel"/> class.
        /// </summary>
        /// <param name="imageString">Image string.</param>
        public CarouselModel(string imageString)
        {
            // The image name is used as given, for example "screen_01.png". There is no check for
            // null or an empty value.
            Image = imageString;
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>The image.</value>
        public string Image
        {
            get => image;
            set => image = value;
        }
    }
}
