namespace Alvevo.Arclight.Base.Core.Resources
{
    public partial class AppResource {
        
        public static string WeWillNeed35WorkingDaysToVerifyYourAccount {
            get {
                return ResourceManager.GetString("WeWillNeed35WorkingDaysToVerifyYourAccount", resourceCulture);
            }
        }
        
        public static string WhatSInside {
            get {
                return ResourceManager.GetString("WhatSInside", resourceCulture);
            }
        }
        
        public static string WhichMilkDidYouBoughtBefore {
            get {
                return ResourceManager.GetString("WhichMilkDidYouBoughtBefore", resourceCulture);
            }
        }
        
        public static string Wholesales {
            get {
                return ResourceManager.GetString("Wholesales", resourceCulture);
            }
        }
        
        public static string Workflow {
            get {
                return ResourceManager.GetString("Workflow", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string Yesterday {
            get {
                return ResourceManager.GetString("Yesterday", resourceCulture);
            }
        }
        
        public static string YouCanReturnItemManually {
            get {
                return ResourceManager.GetString("YouCanReturnItemManually", resourceCulture);
            }
        }
        
        public static string YouHave {
            get {
                return ResourceManager.GetString("YouHave", resourceCulture);
            }
        }
        
        public static string YouHaveAverageInternetConnection {
            get {
                return ResourceManager.GetString("YouHaveAverageInternetConnection", resourceCulture);
            }
        }
        
        public static string YouHaveGoodInternetConnection {
            get {
                return ResourceManager.GetString("YouHaveGoodInternetConnection", resourceCulture);
            }
        }
        
        public static string YouHavePoorInternetConnection {
            get {
                return ResourceManager.GetString("YouHavePoorInternetConnection", resourceCulture);
            }
        }
        
        public static string YouLlEarnIfYouReferSomeone {
            get {
                return ResourceManager.GetString("YouLlEarnIfYouReferSomeone", resourceCulture);
            }
        }
        
        public static string YouOwe {
            get {
                return ResourceManager.GetString("YouOwe", resourceCulture);
            }
        }
        
        public static string YourAccountHasBeenSuccessfullyCreated {
            get {
                return ResourceManager.GetString("YourAccountHasBeenSuccessfullyCreated", resourceCulture);
            }
        }
        
        public static string YourAvailableLimitIsNotEnough {
            get {
                return ResourceManager.GetString("YourAvailableLimitIsNotEnough", resourceCulture);
            }
        }
        
        public static string YoureInOfflineMode {
            get {
                return ResourceManager.GetString("YoureInOfflineMode", resourceCulture);
            }
        }
        
        public static string YourEmail {
            get {
                return ResourceManager.GetString("YourEmail", resourceCulture);
            }
        }
        
        public static string YoureSuccessfullyReferred {
            get {
                return ResourceManager.GetString("YoureSuccessfullyReferred", resourceCulture);
            }
        }
        
        public static string YourFileHasBeenSuccessfullySubmitted {
            get {
                return ResourceManager.GetString("YourFileHasBeenSuccessfullySubmitted", resourceCulture);
            }
        }
        
        public static string YourPhoneNumber {
            get {
                return ResourceManager.GetString("YourPhoneNumber", resourceCulture);
            }
        }
        
        public static string YourStockOperationIsSuccessful {
            get {
                return ResourceManager.GetString("YourStockOperationIsSuccessful", resourceCulture);
            }
        }
        
        public static string YourSubmissionIsSuccessfullyCreated {
            get {
                return ResourceManager.GetString("YourSubmissionIsSuccessfullyCreated", resourceCulture);
            }
        }
        
        public static string YouStillNeed {
            get {
                return ResourceManager.GetString("YouStillNeed", resourceCulture);
            }
        }
        
        public static string YouVeCompleteStampMilestone {
            get {
                return ResourceManager.GetString("YouVeCompleteStampMilestone", resourceCulture);
            }
        }
        
        public static string YouVeCompleteStampMilestoneGetYourRewardNow {
            get {
                return ResourceManager.GetString("YouVeCompleteStampMilestoneGetYourRewardNow", resourceCulture);
            }
        }
    }
}
