/*
 * Rebuilds the workstack tables WorkList3, WorkList7, MtReport, SeeInstruction and WorkListDetails
 * from their source tables while holding the UpdateDatabase step in ProcessProtector. Each table
 * is emptied and then given its query. WorkListDetails comes last because it joins WorkList3 and
 * MtReport. Failures are captured, logged and rethrown, the step is always released in finally,
 * and only a successful run with a token sends that token back to the client.
 */
using AlreBex.Processes;
using AlreBex.Service.Communications;
using AlreBex.Service.Processes;

namespace AlreBex.Service.Handlers.Workstack;

public class WorkstackRefreshCommandHandler : CommandHandler<WorkstackRefreshToken>
{
    public override async Task HandleAsync(WorkstackRefreshToken? inputCommand)
    {
        // we use commandInput null checking for allowing calling method with no token
        // it must be used when token is only fed to trigger a refresh of the base code
        // reload method triggers invokes, that in turn trigger this method => ... => cic.
        if (inputCommand != null && string.IsNullOrWhiteSpace(inputCommand.Message) == false)
        {
            Console.WriteLine($"WorkstackRefreshToken = {inputCommand.Message}");
        }

        // We must wait for no more requests being handled while database is cleared for preventing database already in use exceptions.
        await ProcessProtector.WaitForProcessIfIsRunningAsync(ProcessSteps.CommandHandlingSteps.UpdateDatabase);


        // StartProcessAsync itself blocks until the semaphore is free, so a second caller queues
        // here even if another run starts between the wait and this call; one rebuild runs at a
        // time.
        await ProcessProtector.StartProcessAsync(ProcessSteps.CommandHandlingSteps.UpdateDatabase);

        var datalayer = DataLayer.GetDataLayerMsSql();


        try
        {
            await datalayer.Table("WorkList3").DeleteAsync();

            // WorkList3 takes the entries that have no send state, since NULLIF(x, '') IS NULL
            // holds for both NULL and empty text. When is3variations is false, orphaned, removed
            // and moved rows are also dropped.
            await datalayer.Table("WorkList3").SelectAsync(/*sql*/ $@"
SELECT 
    W.* 	
FROM WorkList W 
WHERE W.WorkFlowState = 'WorkStackEntered' 
AND NULLIF(W.CMS_SendState, '') is null" +

(is3variations ? "" : @"
AND W.Orphan = 'No' AND W.Removed = 'No' AND W.Moved = 'No'"));


            await datalayer.Table("WorkList7").DeleteAsync();

            // WorkList7 takes the other side: only rows that have a send state. The inner query
            // counts identical rows into wlCount. The outer query groups by performer, creator,
            // site title and topic creation time to the second, keeping the latest created and
            // modified times.
            await datalayer.Table("WorkList7").SelectAsync(/*sql*/$@"	
WITH wl AS 
(
	SELECT 
		W.CreatedBy,
		W.DictationId,
		W.Id,
		MAX(W.CreatedUTC) AS CreatedUTC,
		MAX(W.ModifiedUTC) AS ModifiedUTC,
		W.Duration,
		W.PerformedBy,
		S.Title, 
		W.[wlCount], 
		DT.CreatedUTC ""DictCreatedUTC"",
		W.WorkFlowState,
		W.CMS_SendState	
	FROM 
	(
		SELECT  
			*, 
			count() ""wlCount"" 
		FROM WorkList
		WHERE WorkFlowState = 'WorkStackEntered' and NULLIF(CMS_SendState, '') is not null
		group by CreatedBy,
		CreatedUTC ,
		DictationId ,
		ModifiedUTC ,
		Duration ,
		CMS_SendState
	) W 
	LEFT OUTER JOIN DictationTopics DT ON (W.DictationTopicId=DT.Id)
	LEFT OUTER JOIN Sites S ON W.SiteId = S.Id
	GROUP BY W.PerformedBy, CreatedBy, S.Title, strftime('%Y-%m-%d %H:%M:%S',datetime(DT.CreatedUtc, 'localtime'))
) 	
SELECT 
	W.DictationId AS ""DictationId"", 
	W.CreatedUTC AS ""CreatedUTC"", 
	W.ModifiedUTC AS ""ModifiedUTC"", 
	W.Duration AS ""Duration"",
	W.CreatedBy AS ""CreatedBy"", 
	W.Id AS ""Id"", 
	W.PerformedBy, 
	W.Title AS ""SiteTitle"", 
	W.[wlCount] AS ""wlCount"", 
	W.DictCreatedUTC AS ""DictCreatedUTC"", 
	W.WorkFlowState AS ""WorkFlowState"", 
	W.CMS_SendState AS ""CMS_SendState""
FROM wl W
WHERE NULLIF(W.CMS_SendState, '') is not null");


            await datalayer.Table("MtReport").DeleteAsync();

            // Takes each MtInboundTest row together with its patient link; PatientId is NULL where
            // no patient link exists.
            await datalayer.Table("MtReport").SelectAsync($@"
SELECT 
    M.Id, 
    M.WorkflowStatus, 
    M.PredefinedReportId, 
    M.VersionNo, 
    M.DictationText, 
    M.DictationSize, 
    M.PrintableText, 
    M.ReportTitle, 
    M.NumberOfLines, 
    M.DocxContent, 
    M.TxtContent, 
    M.AdditionalInfo, 
    M.WorkDescription, 
    M.TemplateName, 
    M.FirstLetter, 
    M.SignLevels, 
    M.ModifiedUtc, 
    M.CustomDictatorCode, 
    M.CustomDictatorDestinationCode, 
    M.ImageContent, 
    M.AudioContent, 
    RLs.ResourceLinkId, 
    RLs.ForeignId AS ""PatientId""
FROM MtInboundTest M 
		LEFT OUTER JOIN ResourceLinks RLs ON (M.InboundReportId=RLs.InboundReportId AND RLs.ResourceType = 'patient')");


            await datalayer.Table("SeeInstruction").DeleteAsync();

            // Takes the same column set for DictationInstruction rows, with the application link's
            // ForeignId as ApplicationData.
            await datalayer.Table("SeeInstruction").SelectAsync(/*sql*/$@"
SELECT DA.Id, 
	 DA.WorkflowStatus, 
	 DA.PredefinedReportId, 
	 DA.VersionNo, 
	 DA.DictationText, 
	 DA.DictationSize, 
	 DA.PrintableText, 
	 DA.ReportTitle, 
	 DA.NumberOfLines, 
	 DA.DocxContent, 
	 DA.TxtContent, 
	 DA.AdditionalInfo, 
	 DA.WorkDescription, 
	 DA.TemplateName, 
	 DA.FirstLetter, 
	 DA.SignLevels, 
	 DA.ModifiedUtc, 
	 DA.CustomDictatorCode, 
	 DA.CustomDictatorDestinationCode, 
	 DA.ImageContent, 
	 DA.AudioContent, 
	 rls.ForeignId ""ApplicationData""
FROM DictationInstruction DA 
LEFT OUTER JOIN ResourceLinks rls ON DA.DictationInstructionId=rls.DictationInstructionId AND rls.ResourceType='application'");

            await datalayer.Table("WorkListDetails").DeleteAsync();

            // Joins the freshly rebuilt WorkList3 to topics, MtReport and patients. Status is the
            // constant 3, and DADate is the date part of the report creation time.
            await datalayer.Table("WorkListDetails").SelectAsync($@"
select
    wl.*, 
    DT.Id AS na, 
    DT.CreatedUTC, 
    DT.PerformedBy as DTPerformedBy, 
    DA.ReportTitle, 
    DA.NumberOfLines, 
    DA.WorkFlowStatus, 
    DA.SignLevels, 
    DA.PredefinedReportId, 
    DA.WorkDescription, 
    p.FullName, 
    p.FullAdress, 
    p.CenId, 
    p.FirstName, 
    p.LastName, 
    p.OrginalCenId, 
    p.OrginalMrn, 
    DT.Priority AS DTPriority, 
    DA.DictationText, 
    strftime('%Y-%m-%d', DA.CreatedUtc) as DADate, 
    wl.CreatedUtc as WLDate, 
    DA.AudioContent, 
    3 as Status, 
    wl.[SiteTitle] 
from WorkList3 wl 
LEFT OUTER JOIN DictationTopics DT ON (wl.DictationTopicId = DT.Id) 
LEFT OUTER JOIN MtReport DA ON (wl.Id = DA.ResourceLinkId) 
LEFT OUTER JOIN Patients p ON (wl.ResourceLinkId = p.PatientId)");
        }
        catch (Exception ex)
        {
            Logger.CaptureException(ex);

            Console.WriteLine("Error refreshing workstack: " + ex.Message);
            Console.WriteLine("Error refreshing workstack: " + ex.StackTrace);
            throw;
        }
        finally
        {
            // Runs even on failure so the step is released. EndProcessAsync holds the semaphore
            // for one more second before releasing it.
            await ProcessProtector.EndProcessAsync(ProcessSteps.CommandHandlingSteps.UpdateDatabase);
        }
        // Reached only when the rebuild succeeded, since the catch block rethrows.
        if (inputCommand != null)
        {
            await OssConduitLocator.GetOssConduit().DispatchServerCommandToClientAsync(inputCommand);
        }
    }
}
