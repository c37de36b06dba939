/*
 * Chooses and loads the diagram images shown for the connected chiller: cooling and heating
 * diagrams at 50 Hz and 60 Hz, a facility-water diagram and a pump diagram. Each image is fetched
 * as a pack resource whose name is built from the chiller's capacity, cooling type and power
 * supply and from a pump type found in its product number. Initialize reads those values from
 * Shell.Chiller.Type, works out the pump type and calls the loaders. It runs once in the
 * constructor and again on each chiller refresh whose product number differs from the one last
 * applied. Every image property raises a change notification on set, so bound views update as soon
 * as a loader assigns it.
 */
using HRR.Model.Chiller;
using System;
using System.Windows.Media.Imaging;

namespace HRR.ViewModel
{
    internal class SpecificationViewModel : ViewModel
    {
        /// <summary>
        /// Holds the product number last applied by Initialize. Each refresh compares against it to
        /// skip reloading images for the same chiller, and it stays unchanged while the chiller
        /// reports no product number.
        /// </summary>
        private string productNumber;

        private BitmapImage cooling50;

        public BitmapImage Cooling50
        {
            get { return cooling50; }
            set 
            { 
                cooling50 = value;
                OnPropertyChanged("Cooling50");
            }
        }

        private BitmapImage cooling60;

        public BitmapImage Cooling60
        {
            get { return cooling60; }
            set 
            { 
                cooling60 = value;
                OnPropertyChanged("Cooling60");
            }
        }


        private BitmapImage heating50;

        public BitmapImage Heating50
        {
            get { return heating50; }
            set 
            { 
                heating50 = value;
                OnPropertyChanged("Heating50");
            }
        }

        private BitmapImage heating60;

        public BitmapImage Heating60
        {
            get { return heating60; }
            set
            {
                heating60 = value;
                OnPropertyChanged("Heating60");
            }
        }

        private BitmapImage facilityWater;

        public BitmapImage FacilityWater
        {
            get { return facilityWater; }
            set
            {
                facilityWater = value;
                OnPropertyChanged("FacilityWater");
            }
        }

        private BitmapImage pump;

        public BitmapImage Pump
        {
            get { return pump; }
            set 
            { 
                pump = value;
                OnPropertyChanged("Pump");
            }
        }

        private const int chillerCapacityIndex = 4;
        private const int chillerTypeIndex = 7;

        public SpecificationViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {
            Initialize();
        }

        public override void OnChillerRefreshed(object sender, EventArgs e)
        {
            // only initialize when the productnumber changes
            if (productNumber != Shell.Chiller.Type.ProductNumber)
            {
                Initialize();
            }
        }

        private void LoadCoolingImages(int chillerCapacity, string powerSupply)
        {
            // The underscore is added here so the capacity 10 and 50 names read like
            // Cooling_10_W_20_50HZ.png, for capacity 10, cooling type W and power supply "20"; the
            // other branch does not use the power supply.
            powerSupply = "_" + powerSupply;

            // Only capacities 10 and 50 have cooling diagrams that vary by cooling type and power
            // supply.
            if (chillerCapacity == 10 || chillerCapacity == 50)
            {
                var imageAmerica50 = new BitmapImage();
                imageAmerica50.BeginInit();
                imageAmerica50.UriSource = new Uri(@"pack://application:,,,/Resources/Cooling_" + chillerCapacity + "_" + Shell.Chiller.Type.CoolingType + powerSupply + "_50HZ.png");
                imageAmerica50.EndInit();
                Cooling50 = imageAmerica50;


                var imageAmerica60 = new BitmapImage();
                imageAmerica60.BeginInit();
                imageAmerica60.UriSource = new Uri(@"pack://application:,,,/Resources/Cooling_" + chillerCapacity + "_" + Shell.Chiller.Type.CoolingType + powerSupply + "_60HZ.png");
                imageAmerica60.EndInit();
                Cooling60 = imageAmerica60;
                
                return;
            }

            // Every other capacity uses a zero-padded name with no cooling type or power supply;
            // for example, capacity 12 gives Cooling_012_50HZ.png and Cooling_012_60HZ.png.
            var imageEurope50 = new BitmapImage();
            imageEurope50.BeginInit();
            imageEurope50.UriSource = new Uri(@"pack://application:,,,/Resources/Cooling_0" + chillerCapacity + "_50HZ.png");
            imageEurope50.EndInit();
            Cooling50 = imageEurope50;


            var imageEurope60 = new BitmapImage();
            imageEurope60.BeginInit();
            imageEurope60.UriSource = new Uri(@"pack://application:,,,/Resources/Cooling_0" + chillerCapacity + "_60HZ.png");
            imageEurope60.EndInit();
            Cooling60 = imageEurope60;
            
        }

        private void LoadHeatingImages(int chillerCapacity, string powerSupply)
        {
            // For capacity 10, only power supply "10" adds a suffix and any other value is
            // dropped, so cooling type W with power supply "20" gives Heating_10_W_50HZ.png.
            if (chillerCapacity == 10)
            {
                if (powerSupply == "10")
                {
                    powerSupply = "_10";
                }

                else
                {
                    powerSupply = "";
                }
                var image50 = new BitmapImage();
                image50.BeginInit();
                image50.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_" + chillerCapacity + "_" + Shell.Chiller.Type.CoolingType + powerSupply + "_50HZ.png");
                image50.EndInit();
                Heating50 = image50;


                var image60 = new BitmapImage();
                image60.BeginInit();
                image60.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_" + chillerCapacity + "_" + Shell.Chiller.Type.CoolingType + powerSupply + "_60HZ.png");
                image60.EndInit();
                Heating60 = image60;
                return;
            }

            // Capacity 50 uses one fixed pair of files whatever the cooling type or power supply.
            if (chillerCapacity == 50)
            {
                var image50 = new BitmapImage();
                image50.BeginInit();
                image50.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_50_A_W_50HZ.png");
                image50.EndInit();
                Heating50 = image50;


                var image60 = new BitmapImage();
                image60.BeginInit();
                image60.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_50_A_W_60HZ.png");
                image60.EndInit();
                Heating60 = image60;
                return;
            }

            // Capacities 12 and 18 share a diagram chosen by power supply alone; for example, "20"
            // gives Heating_012_018_20_50HZ.png.
            if (chillerCapacity == 12 || chillerCapacity == 18)
            {
                var image50 = new BitmapImage();
                image50.BeginInit();
                image50.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_012_018_" + powerSupply + "_50HZ.png");
                image50.EndInit();
                Heating50 = image50;


                var image60 = new BitmapImage();
                image60.BeginInit();
                image60.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_012_018_" + powerSupply + "_60HZ.png");
                image60.EndInit();
                Heating60 = image60;
                return;
            }

            // Any capacity other than 10, 50, 12 or 18 falls through to the 024_030 pair, again
            // named by power supply.
            var image50024 = new BitmapImage();
            image50024.BeginInit();
            image50024.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_024_030_" + powerSupply + "_50HZ.png");
            image50024.EndInit();
            Heating50 = image50024;


            var image60024 = new BitmapImage();
            image60024.BeginInit();
            image60024.UriSource = new Uri(@"pack://application:,,,/Resources/Heating_024_030_" + powerSupply + "_60HZ.png");
            image60024.EndInit();
            Heating60 = image60024;
        }

        /// <summary>
        /// Checks run from most to least specific and each match returns, so their order decides
        /// which file wins. One BitmapImage is created up front and initialised only in the branch
        /// taken.
        /// </summary>
        private void LoadPumpImage(string pumpType, string powerSupply, int chillerCapacity)
        {

            var image = new BitmapImage();

            // For capacities 50 and 10, any pump type containing "T" (T, T1 or MT) selects the
            // T-pump diagram, and an empty pump type selects the standard one.
            if (chillerCapacity == 50)
            {
                if (!pumpType.Contains("T"))
                {
                    image.BeginInit();
                    image.UriSource = new Uri(@"pack://application:,,,/Resources/Pump_50.png");
                    image.EndInit();
                    Pump = image;
                    return;
                }

                image.BeginInit();
                image.UriSource = new Uri(@"pack://application:,,,/Resources/Pump_HRR_050_T1_T2.png  ");
                image.EndInit();
                Pump = image;
                return;
            }

            if (chillerCapacity == 10)
            {
                if (!pumpType.Contains("T"))
                {
                    image.BeginInit();
                    image.UriSource = new Uri(@"pack://application:,,,/Resources/Standard_Pump_10.png");
                    image.EndInit();
                    Pump = image;
                    return;
                }

                image.BeginInit();
                image.UriSource = new Uri(@"pack://application:,,,/Resources/T1_Pump_10.png");
                image.EndInit();
                Pump = image;
                return;
            }

            // T or MT pumps at capacities 12 to 18 have their own diagram only with power supply
            // "10"; every other combination goes on to the checks below.
            if(chillerCapacity >= 12 && chillerCapacity <= 18)
            {
                if (pumpType == "T" || pumpType == "MT")
                {
                    if (powerSupply == "10")
                    {
                        image.BeginInit();
                        image.UriSource = new Uri(@"pack://application:,,,/Resources/HRR012-018_10_T.png");
                        image.EndInit();
                        Pump = image;
                        return;
                    }
                }
            }

            if (chillerCapacity >= 12 && chillerCapacity <= 30)
            {
                // An MT pump with power supply "20" anywhere from 12 to 30 gets the shared MT
                // diagram. For example, MT at capacity 15 with "20" lands here, while MT at
                // capacity 24 with "10" reaches the generic name below.
                if(pumpType == "MT" && powerSupply == "20")
                {
                    image.BeginInit();
                    image.UriSource = new Uri(@"pack://application:,,,/Resources/HRR012-030_20_MT.png");
                    image.EndInit();
                    Pump = image;
                    return;
                }

                if (pumpType == "")
                {
                    image.BeginInit();
                    image.UriSource = new Uri(@"pack://application:,,,/Resources/HRR012-030_StandardPPump_Z.png");
                    image.EndInit();
                    Pump = image;
                    return;
                }
            }

            // In the generic fallback, MT adds the power supply, giving MT_10_Pump.png for power
            // supply "10", while T and T1 give T_Pump.png and T1_Pump.png. For instance, a T pump
            // at capacity 12 with power supply "20" passes every branch above and ends here.
            image.BeginInit();
            if (pumpType == "MT")
            {
                image.UriSource = new Uri(@"pack://application:,,,/Resources/" + pumpType + "_" + powerSupply + "_Pump.png");
            }
            else
            {
                image.UriSource = new Uri(@"pack://application:,,,/Resources/" + pumpType + "_Pump.png");
            }
                
            image.EndInit();
            Pump = image;
            return;
        }

        private void Initialize()
        {
            // A chiller without a product number leaves every image and the cached productNumber
            // as they were, so the next refresh tries again.
            if (Shell.Chiller.Type.ProductNumber != null)
            {
                productNumber = Shell.Chiller.Type.ProductNumber;

                int chillerCapacity = Shell.Chiller.Type.ChillerCapacity;
                string coolingType = Shell.Chiller.Type.CoolingType.ToString();
                string powerSupply = Shell.Chiller.Type.PowerSupply;
                string pumpType = ExtractPumpType(productNumber);

                // A T1 pump at capacities 11 to 49 triggers an information prompt, but the images
                // are still loaded afterwards.
                if (pumpType == "T1" && (chillerCapacity > 10 && chillerCapacity < 50))
                {
                    Shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, "Diagram not available in this software version.", false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                }
                LoadCoolingImages(chillerCapacity, Shell.Chiller.Type.PowerSupply);
                LoadHeatingImages(chillerCapacity, Shell.Chiller.Type.PowerSupply);

                // Only water-cooled ("W") chillers load a facility-water diagram; for other
                // cooling types FacilityWater keeps its current image.
                if (coolingType == "W")
                {
                    LoadFacilityWater(chillerCapacity);
                }
                LoadPumpImage(pumpType, powerSupply, chillerCapacity);
            }
        }

        /// <summary>
        /// The tests run in this order because "MT" and "T1" both contain "T". A product number
        /// containing "MT" is reported as MT even if it also contains "T1", any other "T" anywhere
        /// in the string yields "T", and no match gives the empty string.
        /// </summary>
        private string ExtractPumpType(string productNumber)
        {
            if (productNumber.Contains("MT"))
            {
                return "MT";
            }
            if (productNumber.Contains("T1"))
            {
                return "T1";
            }
            if (productNumber.Contains("T"))
            {
                return "T";
            }
            return "";
        }

        /// <summary>
        /// BeginInit is called before branching, and each branch sets UriSource and then calls
        /// EndInit itself, because BitmapImage needs the source set between the two. Capacities
        /// other than 10 and 50 get the generic FacilityWater.png.
        /// </summary>
        private void LoadFacilityWater(int capacity)
        {
            var image = new BitmapImage();
            image.BeginInit();
            if (capacity == 10)
            {
                image.UriSource = new Uri(@"pack://application:,,,/Resources/FacilityWater_10.png");
                image.EndInit();
                FacilityWater = image;
                return;
            }
            if (capacity == 50)
            {
                image.UriSource = new Uri(@"pack://application:,,,/Resources/FacilityWater_50.png");
                image.EndInit();
                FacilityWater = image;
                return;
            }


            image.UriSource = new Uri(@"pack://application:,,,/Resources/FacilityWater.png");
            image.EndInit();
            FacilityWater = image;
            return;
        }
    }
}
