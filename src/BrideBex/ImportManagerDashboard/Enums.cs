/*
 * Lists import pipeline statuses and lab linking modes. The Description attributes hold display
 * text for each linking mode, whose values are fixed at zero and one.
 */
using System.ComponentModel;

namespace BrideBex.ImportManagerDashboard
{
   public enum Status
   {
      ImportError,
      ConsumeError,
      HandoffError,
      AwaitingConsume,
      AwaitingHandoff,
      QueuedForHandoff,
      AwaitingImport,
      Complete,
      CompleteAndAwaitingImport
   };

   public enum LabLinkingType
   {
      [Description("Date Linked")]
      DateLinked = 0,
      [Description("Case Linked")]
      CaseLinked = 1
   }

}
