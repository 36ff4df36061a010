/*
 * Maps a string key to an IDispatcherAgent instance created by reflection. Callers either pass a
 * BaseEntity, whose runtime type's full name becomes the key, or pass an operation label directly,
 * and the parameterless form supplies a fixed label. The string overload's switch pairs each
 * recognised key with a class name and a namespace. TryCreateDispather joins the two into an
 * assembly-qualified name, loads that type and instantiates it. No state is kept between calls, so
 * every successful call returns a fresh agent, and callers must check for null before using the
 * result.
 */
using System;
using Fenlalio.CommonLibrary.Entities;

namespace Fenlalio.Communication.Library.DispatcherAgent
{
    /// <summary>
    /// Holds only stateless static methods. The switch in the string overload is the one table that
    /// links keys to agent classes, so a new kind of work needs a case there and an assembly whose
    /// name equals the namespace given.
    /// </summary>
    public static class DispatcherAgentFactory
    {
        /// <summary>
        /// Parameterless form that asks for the "MessageDispatcherAgent" key, which the switch below
        /// maps to the messages agent.
        /// </summary>
        public static IDispatcherAgent GetDispatcherAgent()
        {
            return GetDispatcherAgent("MessageDispatcherAgent");
        }

        /// <summary>
        /// A null entity falls back to the parameterless form instead of throwing. Otherwise the
        /// key is Type.FullName. For example, an entity of class Message yields
        /// "Fenlalio.CommonLibrary.Entities.Messages.Message", which matches its label below.
        /// </summary>
        public static IDispatcherAgent GetDispatcherAgent(BaseEntity content)
        {
            return content == null ? GetDispatcherAgent() : GetDispatcherAgent(content.GetType().FullName);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, as with any C# string switch, so "sms" or a key
        /// with trailing spaces falls through and the method returns null. A null key also matches
        /// no case and returns null rather than throwing. Keys come from two sources: full type
        /// names, which the BaseEntity overload produces, and short labels such as "SMS" or
        /// "AwardCreation", which only a caller passing the string itself can reach. Several keys
        /// may share one agent class, and several classes may share one assembly.
        /// </summary>
        public static IDispatcherAgent GetDispatcherAgent(string contentClassName)
        {
            // Stays null when no case matches, because the switch has no default branch; that null
            // is what the method returns.
            IDispatcherAgent dispatcher = null;

            switch (contentClassName)
            {
                // Here the class name differs from the last part of the namespace. The lookup is
                // for RequestNotificationDispatcherAgent inside the MessageDispatcherAgent
                // assembly, so that class must exist there for this key to yield an agent.
                case "XML.RequestNotification":
                    dispatcher = TryCreateDispather("RequestNotificationDispatcherAgent", "Fenlalio.Communication.Library.MessageDispatcherAgent");
                    break;

                // Eleven labels share one agent. The first is the label the parameterless overload
                // passes, and the rest include full entity type names that arrive through the
                // BaseEntity overload.
                case "MessageDispatcherAgent":
                case "XML.EAuctionNotification":
                case "FinishPublishContract.CreateReceipt":
                case "NextWay.Entities.Marketplace.Tendering.ProcessMessage":
                case "Fenlalio.CommonLibrary.Entities.Vortalreceiver.FenlalioEnvelope":
                case "Fenlalio.CommonLibrary.Entities.Vortalreceiver.DocumentReceiver":
                case "Fenlalio.CommonLibrary.Entities.Vortalreceiver.FenlalioPackage":
                case "Fenlalio.CommonLibrary.Entities.Vortalreceiver.FenlalioReceipt":
                case "Fenlalio.CommonLibrary.Entities.Messages.Message":
                case "Fenlalio.CommonLibrary.Entities.Communications.CustomMailMessage":
                case "Fenlalio.CommonLibrary.Entities.AppProfiles.ServiceProvisionItem":
                    // The MessageDispatcherAgent assembly also hosts the classes for the
                    // RequestNotification and PublishBiddersRepliesList keys, so renaming that
                    // assembly affects all three cases.
                    dispatcher = TryCreateDispather("FenlalioMessagesDispatcherAgent", "Fenlalio.Communication.Library.MessageDispatcherAgent");
                    break;

                case "XVERGABE":
                    dispatcher = TryCreateDispather("XVergabeDispatcherAgent", "Fenlalio.Communication.Library.XVergabeDispatcherAgent");
                    break;

                case "BASE":
                    dispatcher = TryCreateDispather("BASEDispatcherAgent", "Fenlalio.Communication.Library.BASEDispatcherAgent");
                    break;

                case "ISVZ":
                    dispatcher = TryCreateDispather("ISVZDispatcherAgent", "Fenlalio.Communication.Library.ISVZDispatcherAgent");
                    break;

                case "INCM":
                    dispatcher = TryCreateDispather("INCMDispatcherAgent", "Fenlalio.Communication.Library.INCMDispatcherAgent");
                    break;

                case "ScanMarket":
                    dispatcher = TryCreateDispather("ScanMarketDispatcherAgent", "Fenlalio.Communication.Library.ScanMarketDispatcherAgent");
                    break;

                case "ElectronicBilling":
                    dispatcher = TryCreateDispather("ElectronicBillingDispatcherAgent", "Fenlalio.Communication.Library.ElectronicBillingDispatcherAgent");
                    break;

                case "EAuction":
                    dispatcher = TryCreateDispather("EAuctionDispatcherAgent", "Fenlalio.Communication.Library.EAuctionDispatcherAgent");
                    break;

                case "PublishEAuctionNotice":
                    dispatcher = TryCreateDispather("EAuctionNoticeDispatcherAgent", "Fenlalio.Communication.Library.EAuctionNoticeDispatcherAgent");
                    break;

                case "PublishEAuctionInvitation":
                    dispatcher = TryCreateDispather("EAuctionInvitationDispatcherAgent", "Fenlalio.Communication.Library.EAuctionInvitationDispatcherAgent");
                    break;

                case "FenlalioReceiver":
                    dispatcher = TryCreateDispather("FenlalioReceiverDispatcherAgent", "Fenlalio.Communication.Library.FenlalioReceiverDispatcherAgent");
                    break;

                case "NextWay.Entities.Marketplace.Tendering.ReplyAnalysis":
                    dispatcher = TryCreateDispather("ReplyAnalysisDispatcherAgent", "Fenlalio.Communication.Library.ReplyAnalysisDispatcherAgent");
                    break;

                case "NextWay.CommonBusiness.Entities.Events.BusinessEvent":
                    dispatcher = TryCreateDispather("EventDispatcherAgent", "Fenlalio.Communication.Library.EventDispatcherAgent");
                    break;

                // Only the exact type MailMessage lands here. CustomMailMessage, listed among the
                // messages keys above, goes to a different agent even though the names are close.
                // Because the BaseEntity overload uses the runtime type, a subclass of either
                // would have a different full name and match neither case.
                case "Fenlalio.CommonLibrary.Entities.Communications.MailMessage":
                    dispatcher = TryCreateDispather("MailDispatcherAgent", "Fenlalio.Communication.Library.MailDispatcherAgent");
                    break;

                case "SMS":
                    dispatcher = TryCreateDispather("SMSDispatcherAgent", "Fenlalio.Communication.Library.SMSDispatcherAgent");
                    break;

                case "Archive":
                    dispatcher = TryCreateDispather("ArchiveDispatcherAgent", "Fenlalio.Communication.Library.ArchiveDispatcherAgent");
                    break;

                // This key and the next one load different classes from the same
                // TimestampServicesDispatcherAgent assembly.
                case "DSTimestampService":
                    dispatcher = TryCreateDispather("DSTimestampServicesDispatcherAgent", "Fenlalio.Communication.Library.TimestampServicesDispatcherAgent");
                    break;

                case "TimestampBalanceService":
                    dispatcher = TryCreateDispather("TimestampBalanceServiceDispatcherAgent", "Fenlalio.Communication.Library.TimestampServicesDispatcherAgent");
                    break;

                // Nine keys, a mix of entity type names and operation labels, all go to
                // ContractDispatcherAgent. Further down, the same assembly supplies separate
                // classes for invoices, warranties, execution plans, financial settings and
                // contract documents.
                case "NextWay.Entities.Marketplace.Tendering.ReplyEnvelope":
                case "NextWay.Entities.Marketplace.Tendering.ProcurementContract":
                case "NextWay.ProcurementProcedureDocuments.MetaModel.ActionTypeName":
                case "Fenlalio.CommonLibrary.Entities.Documents.Document":
                case "NextWay.Entities.Marketplace.Tendering.ProcurementContractModification":
                case "NextWay.Entities.Marketplace.Tendering.SalesContractModification":
                case "ChangeStateOnSalesContractFromBuyerSide":
                case "ChangeSalesContractStateToInExecution":
                case "CreateContractDetailFromProcurementContract":
                    dispatcher = TryCreateDispather("ContractDispatcherAgent", "Fenlalio.Communication.Library.ContractDispatcherAgent");
                    break;

                case "NextWay.Entities.Marketplace.Tendering.ContractInvoice":
                    dispatcher = TryCreateDispather("ContractInvoiceDispatcherAgent", "Fenlalio.Communication.Library.ContractDispatcherAgent");
                    break;

                case "NextWay.Entities.Marketplace.Tendering.SupplierWarranties":
                    dispatcher = TryCreateDispather("SupplierWarrantyDispatcherAgent", "Fenlalio.Communication.Library.ContractDispatcherAgent");
                    break;

                case "NextWay.Entities.Marketplace.TenderingSupport.ContractExecutionPlan":
                    dispatcher = TryCreateDispather("ContractExecutionPlanDispatcherAgent", "Fenlalio.Communication.Library.ContractDispatcherAgent");
                    break;

                // Three keys, including the encryption one, load different classes from the
                // EnvelopeDecryptionDispatcherAgent assembly.
                case "EnvelopeDecryption.Open":
                    dispatcher = TryCreateDispather("OpenInboxDispatcherAgent", "Fenlalio.Communication.Library.EnvelopeDecryptionDispatcherAgent");
                    break;

                case "EnvelopeDecryption.Finish":
                    dispatcher = TryCreateDispather("FinishOpenInboxDispatcherAgent", "Fenlalio.Communication.Library.EnvelopeDecryptionDispatcherAgent");
                    break;

                case "EnvelopeEncryption":
                    dispatcher = TryCreateDispather("EnvelopeEncryptionDispatcherAgent", "Fenlalio.Communication.Library.EnvelopeDecryptionDispatcherAgent");
                    break;

                case "ArchiveMarkUnusedStorage":
                    dispatcher = TryCreateDispather("UnusedStorageDispatcherAgent", "Fenlalio.Communication.Library.UnusedStorageDispatcherAgent");
                    break;

                // This key and FinishPublishNegotiation load two different classes from the
                // PublishRequestDispatcherAgent assembly.
                case "FinishPublishRequest":
                    dispatcher = TryCreateDispather("PublishRequestDispatcherAgent", "Fenlalio.Communication.Library.PublishRequestDispatcherAgent");
                    break;

                case "FinishPublishNegotiation":
                    dispatcher = TryCreateDispather("NegotiationRequestDispatcherAgent", "Fenlalio.Communication.Library.PublishRequestDispatcherAgent");
                    break;

                case "CopyProcedureRequest":
                    dispatcher = TryCreateDispather("CopyProcedureRequestDispatcherAgent", "Fenlalio.Communication.Library.CopyProcedureRequestDispatcherAgent");
                    break;

                case "AwardCreation":
                    dispatcher = TryCreateDispather("AwardCreationDispatcherAgent", "Fenlalio.Communication.Library.AwardCreationDispatcherAgent");
                    break;

                case "AwardConfirm":
                    dispatcher = TryCreateDispather("AwardConfirmDispatcherAgent", "Fenlalio.Communication.Library.AwardCreationDispatcherAgent");
                    break;

                // This assembly serves four keys in all, each with its own class name, including
                // the suppliers update and award cases further down.
                case "ComparativeAnalysisCreation":
                    dispatcher = TryCreateDispather("ComparativeAnalysisCreationDispatcherAgent", "Fenlalio.Communication.Library.ComparativeAnalysisCreationDispatcherAgent");
                    break;

                case "ComparativeAnalysisFinishCreation":
                    dispatcher = TryCreateDispather("ComparativeAnalysisFinishCreationDispatcherAgent", "Fenlalio.Communication.Library.ComparativeAnalysisCreationDispatcherAgent");
                    break;

                case "CreateCounterProposal":
                    dispatcher = TryCreateDispather("CreateCounterProposalDispatcherAgent", "Fenlalio.Communication.Library.CreateCounterProposalDispatcherAgent");
                    break;

                case "PublishAmendment":
                    dispatcher = TryCreateDispather("PublishAmendmentDispatcherAgent", "Fenlalio.Communication.Library.PublishAmendmentDispatcherAgent");
                    break;

                case "POTService":
                    dispatcher = TryCreateDispather("POTServiceDispatcherAgent", "Fenlalio.Communication.Library.POTServiceDispatcherAgent");
                    break;

                // Two labels share one class, RepublishNoticeDispatcherAgent, whose name matches
                // neither label.
                case "NewRequestInSameProcedure":
                case "CopyRequestDataAndPhasesToNewRequest":
                    dispatcher = TryCreateDispather("RepublishNoticeDispatcherAgent", "Fenlalio.Communication.Library.RepublishNoticeDispatcherAgent");
                    break;

                case "ComparativeAnalysisSuppliersUpdate":
                    dispatcher = TryCreateDispather("ComparativeAnalysisSuppliersEditDispatcherAgent", "Fenlalio.Communication.Library.ComparativeAnalysisCreationDispatcherAgent");
                    break;

                case "ComparativeAnalysisCreationForAward":
                    dispatcher = TryCreateDispather("ComparativeAnalysisCreationForAwardDispatcherAgent", "Fenlalio.Communication.Library.ComparativeAnalysisCreationDispatcherAgent");
                    break;

                // Pipe-separated keys cannot come from the BaseEntity overload, because a type's
                // full name contains no '|', so a caller must build the string. The part after the
                // pipe mirrors an entity type name that, on its own, goes to the event agent or
                // the messages agent.
                case "RelatedPPI|NextWay.CommonBusiness.Entities.Events.BusinessEvent":
                case "RelatedPPI|Fenlalio.CommonLibrary.Entities.Messages.Message":
                    dispatcher = TryCreateDispather("RelatedPPIDispatcherAgent", "Fenlalio.Communication.Library.RelatedPPIDispatcherAgent");
                    break;

                // Seven state-change labels, including the Retro and migration variants, share
                // OpportunityDossierDispatcherAgent. The Reply.ImportPriceList key below loads a
                // different class from the same assembly.
                case "ChangeStateOnOpportunityFromBuyerSide":
                case "ChangeStateComplexOnOpportunityFromBuyerSide":
                case "ChangeOpportunityDossierState":
                case "ChangeStateOnOpportunityFromBuyerSideRetro":
                case "ChangeStateComplexOnOpportunityFromBuyerSideRetro":
                case "ChangeOpportunityDossierStateRetro":
                case "MigrationChangeOpportunitiesDossierStateRetro":
                    dispatcher = TryCreateDispather("OpportunityDossierDispatcherAgent", "Fenlalio.Communication.Library.OpportunityDossierDispatcherAgent");
                    break;

                case "EmailDigest":
                    dispatcher = TryCreateDispather("EmailDigestDispatcherAgent", "Fenlalio.Communication.Library.EmailDigestDispatcherAgent");
                    break;

                case "RequestSIIFService":
                    dispatcher = TryCreateDispather("SiifServiceCallDispatcherAgent", "Fenlalio.Communication.Library.SiifServiceCallDispatcherAgent");
                    break;

                // Import, export and supplier export each load a different class from the single
                // ImportExportAnnualPurchasingPlanNADispatcherAgent assembly.
                case "ImportAnnualPurchasingPlanNA":
                    dispatcher = TryCreateDispather("ImportAnnualPurchasingPlanNADispatcherAgent", "Fenlalio.Communication.Library.ImportExportAnnualPurchasingPlanNADispatcherAgent");
                    break;
                case "ExportAnnualPurchasingPlanNA":
                    dispatcher = TryCreateDispather("ExportAnnualPurchasingPlanNADispatcherAgent", "Fenlalio.Communication.Library.ImportExportAnnualPurchasingPlanNADispatcherAgent");
                    break;
                case "ExportAnnualPurchasingPlanNASupplier":
                    dispatcher = TryCreateDispather("ExportAnnualPurchasingPlanNASupplierDispatcherAgent", "Fenlalio.Communication.Library.ImportExportAnnualPurchasingPlanNADispatcherAgent");
                    break;
                case "DeleteAllAcquisitions":
                    dispatcher = TryCreateDispather("DeleteAllAcquisitionsDispatcherAgent", "Fenlalio.Communication.Library.DeleteAllAcquisitionsDispatcherAgent");
                    break;
                case "PublishPAA":
                    dispatcher = TryCreateDispather("PublishPAADispatcherAgent", "Fenlalio.Communication.Library.PublishPAADispatcherAgent");
                    break;
                case "PublishAnnualPurchasingPlan":
                    dispatcher = TryCreateDispather("PublishAnnualPurchasingPlanDispatcherAgent", "Fenlalio.Communication.Library.PublishAnnualPurchasingPlanDispatcherAgent");
                    break;

                case "ProcessCopyOfAnnualPurchasingPlan":
                    dispatcher = TryCreateDispather("ProcessCopyOfAnnualPurchasingPlanDispatcherAgent", "Fenlalio.Communication.Library.ProcessCopyOfAnnualPurchasingPlanDispatcherAgent");
                    break;

                case "QualificationContractCreation":
                    dispatcher = TryCreateDispather("QualificationContractDispatcherAgent", "Fenlalio.Communication.Library.QualificationContractDispatcherAgent");
                    break;

                case "CreateLeadAndContract":
                    dispatcher = TryCreateDispather("CreateLeadAndContractDispatcherAgent", "Fenlalio.Communication.Library.CreateLeadAndContractDispatcherAgent");
                    break;

                case "CreateCompanyGroup":
                    dispatcher = TryCreateDispather("CreateCompanyGroupDispatcherAgent", "Fenlalio.Communication.Library.CreateCompanyGroupDispatcherAgent");
                    break;
                case "TELEMATIC_REGISTER":
                    dispatcher = TryCreateDispather("TELEMATICDispatcherAgent", "Fenlalio.Communication.Library.TELEMATICDispatcherAgent");
                    break;

                case "Reply.ImportPriceList":
                    dispatcher = TryCreateDispather("ImportReplyPriceListDispatcherAgent", "Fenlalio.Communication.Library.OpportunityDossierDispatcherAgent");
                    break;

                case "PublishBiddersRepliesList":
                    dispatcher = TryCreateDispather("SendToNodeDispatcherAgent", "Fenlalio.Communication.Library.MessageDispatcherAgent");
                    break;

                // Both lot-import keys load different classes from the
                // ImportQuestionnaireDispatcherAgent assembly, and neither class name ends in
                // DispatcherAgent.
                case "Request.StartImportLots":
                    dispatcher = TryCreateDispather("SetupRequestLotsImportAgent", "Fenlalio.Communication.Library.ImportQuestionnaireDispatcherAgent");
                    break;

                case "Request.ImportLot":
                    dispatcher = TryCreateDispather("ImportRequestLotsAgent", "Fenlalio.Communication.Library.ImportQuestionnaireDispatcherAgent");
                    break;
                case "CyteNoRequestForQuotation":
                    // The dot in the class name adds a sub-namespace. The type looked up is
                    // "Fenlalio.Communication.Library.CytenoDispatcherAgent.Dispatchers.CyteNoRFQDispatcherAgent"
                    // in the assembly "Fenlalio.Communication.Library.CytenoDispatcherAgent".
                    dispatcher = TryCreateDispather("Dispatchers.CyteNoRFQDispatcherAgent", "Fenlalio.Communication.Library.CytenoDispatcherAgent");
                    break;

                case "ContractDocument":
                    dispatcher = TryCreateDispather("ContractDocumentDispatcherAgent", "Fenlalio.Communication.Library.ContractDispatcherAgent");
                    break;

                case "ContractExecutionDocument":
                    dispatcher = TryCreateDispather("ContractExecutionDocumentDispatcherAgent", "Fenlalio.Communication.Library.ContractDispatcherAgent");
                    break;

                case "GenerateDocumentsZip":
                    dispatcher = TryCreateDispather("GenerateDocumentsZipDispatcherAgent", "Fenlalio.Communication.Library.GenerateDocumentsZipDispatcherAgent");
                    break;

                case "CreateReplyAnalysisFromInboxEnvelopeAsync":
                    dispatcher = TryCreateDispather("CreateReplyAnalysisFromInboxEnvelopeAsyncDispatcherAgent", "Fenlalio.Communication.Library.CreateReplyAnalysisFromInboxEnvelopeAsyncDispatcherAgent");
                    break;

                // Both counter keys produce the same class. Only the instance is returned, not the
                // key, so anything that depends on which label was used has to come from
                // elsewhere.
                case "UpdateFeedbackCounters":
                case "UpdateNotificationCounters":
                    dispatcher = TryCreateDispather("UpdateCountersDispatcherAgent", "Fenlalio.Communication.Library.UpdateCountersDispatcherAgent");
                    break;

                case "NextWay.Entities.Marketplace.Tendering.FinancialSettings":
                    dispatcher = TryCreateDispather("FinancialSettingsDispatcherAgent", "Fenlalio.Communication.Library.ContractDispatcherAgent");
                    break;

                case "ApproveProcurementContract":
                    dispatcher = TryCreateDispather("ApproveProcurementContractDispatcherAgent", "Fenlalio.Communication.Library.ApproveProcurementContractDispatcherAgent");
                    break;
            }

            // Null here means either that no case matched or that the type could not be resolved,
            // and the caller cannot tell which.
            return dispatcher;
        }

        /// <summary>
        /// Builds an assembly-qualified name whose assembly name equals the namespace. For example,
        /// ("SMSDispatcherAgent", "Fenlalio.Communication.Library.SMSDispatcherAgent") becomes
        /// "Fenlalio.Communication.Library.SMSDispatcherAgent.SMSDispatcherAgent,
        /// Fenlalio.Communication.Library.SMSDispatcherAgent". Moving a class into another assembly
        /// or namespace therefore needs this key table changed too.
        /// </summary>
        private static IDispatcherAgent TryCreateDispather(string className, string classNamespace)
        {
            IDispatcherAgent dispatcher = null;
            // A lookup that finds no matching type returns null here rather than throwing, and the
            // check below depends on that.
            var type = Type.GetType(String.Format("{0}.{1}, {0}", classNamespace, className));
            if (type != null)
            {
                // Activator.CreateInstance uses the public parameterless constructor, so each
                // agent class needs one. The cast throws InvalidCastException if the loaded type
                // does not implement IDispatcherAgent. A new instance is created on every call,
                // and nothing is cached.
                dispatcher = (IDispatcherAgent)Activator.CreateInstance(type);
            }
            return dispatcher;
        }
    }
}
