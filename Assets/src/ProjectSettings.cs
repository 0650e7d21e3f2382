/*
 * Exposes project view options as plain properties that a UI can bind to, and keeps them in
 * two-way sync with the editor's live state. The constructor starts a coroutine that attaches the
 * flip, duplicate and rotate actions and then polls every 0.2 seconds. Values that depend on the
 * flat come from a ProjectEventsSubscriber's current flat, with fixed fallbacks when there is
 * none. For each option, the loop first pushes a change made to the public property into the
 * editor, then pulls a change made elsewhere back into the property.
 */
using System;
using System.Collections;

using UnityEngine;

public class ProjectSettings
{
    /// <summary>
    /// Source of the current flat and project. The Current* getters return fixed defaults while it
    /// or its flat is null.
    /// </summary>
    private ProjectEventsSubscriber flatSubscriber = null;

    /// <summary>
    /// These actions get their handlers inside SyncDataWithOldAPI, not directly in the constructor
    /// body.
    /// </summary>
    public Action onProjectHorFlip, onProjectVertFlip, onProjectDuplicate, onProjRotate;

    public ProjectSettings()
    {
        CommonHelper.RunCoroutine(SyncDataWithOldAPI());
        flatSubscriber = new ProjectEventsSubscriber(null, null, null, null, null, null);
        flatSubscriber.Subscribe();
    }

    public bool MoveSnaps { get; set; }
    private bool CurrentMoveSnaps => EditSettings.MoveSnaps;
    public bool BlockWalls { get; set; }
    public bool ShowSubstrate { get; set; }
    public bool ShowGrid { get; set; }
    /// <summary>
    /// Without a flat, the grid falls back to true, while inner sizes, outer sizes and the wall
    /// lock fall back to false.
    /// </summary>
    private bool CurrentShowGrid => flatSubscriber == null || flatSubscriber.CurrentFlat == null ? true : flatSubscriber.CurrentFlat.showGrid;
    public bool ShowInnerWallSizes { get; set; }
    private bool CurrentShowInnerWallSizes => flatSubscriber == null || flatSubscriber.CurrentFlat == null ? false : flatSubscriber.CurrentFlat.DrawInnerSizes;
    public bool ShowOuterWallSizes { get; set; }
    private bool CurrentShowOuterWallSizes => flatSubscriber == null || flatSubscriber.CurrentFlat == null ? false : flatSubscriber.CurrentFlat.DrawOuterSizes;
    public int MetricSystem { get; set; }
    public string MetricSystemCaption => MetricSystemManager.NumEndingString;

    private bool CurrentSubstrateSHowed => SubstrateControl.Current != null && SubstrateControl.Current.Show;

    private bool CurrentBlockWalls => flatSubscriber == null || flatSubscriber.CurrentFlat == null ? false : flatSubscriber.CurrentFlat.ConstructLock;

    private int CurrentMetricSystem => (int)MetricSystemManager.MetricSystem;

    /// <summary>
    /// Does nothing without a current project. Otherwise it copies the project id to the system
    /// clipboard and shows a translated hint.
    /// </summary>
    public void CopyProjectIdToClipboard()
    {
        if (flatSubscriber != null && flatSubscriber.CurrentProject != null)
        {
            GUIUtility.systemCopyBuffer = flatSubscriber.CurrentProject.ProjectId;
            UITHintManager.ShowHintFromTranslation("project url copied to clipboard");
        }
    }

    private IEnumerator SyncDataWithOldAPI()
    {
        onProjectHorFlip += () =>
        {
            HiddenControlPanel.FlipSceneByZ(flatSubscriber.CurrentFlat);
        };
        onProjectVertFlip += () =>
        {
            HiddenControlPanel.FlipSceneByX(flatSubscriber.CurrentFlat);
        };
        onProjectDuplicate += () =>
        {
            URGui.OnSaveAs();
        };
        // Rotation works only in 2D: in 3D it shows a hint and returns; otherwise it rotates the
        // current flat's plan by 90 degrees.
        onProjRotate += () =>
        {
            if (URGui.in3D)
            {
                UITHintManager.ShowHintFromTranslation("action_only_for_2d");
                return;
            }

            HiddenControlPanel.RotatePlan(flatSubscriber.CurrentFlat, 90f);
        };

        // Each option keeps two shadows: the last value seen on the public property and the last
        // value seen in the editor. Comparing them each tick tells which side changed.
        bool _moveSnaps = MoveSnaps = CurrentMoveSnaps;
        bool _moveSnapsCurrent = CurrentMoveSnaps;
        bool _blockWallsThis = BlockWalls = CurrentBlockWalls;
        bool _blockWallsCurrent = BlockWalls;
        bool _showSubstrateThis = ShowSubstrate = CurrentSubstrateSHowed;
        bool _showSubstrateCurrent = CurrentSubstrateSHowed;
        bool _showGridThis = ShowGrid = CurrentShowGrid;
        bool _showGridCurrent = _showGridThis;
        bool _showInnerWallSizes = ShowInnerWallSizes = CurrentShowInnerWallSizes;
        bool _showInnerWallSizesCurrent = _showInnerWallSizes;
        bool _showOuterWallSizes = ShowOuterWallSizes = CurrentShowOuterWallSizes;
        bool _showOuterWallSizesCurrent = _showOuterWallSizes;
        int _metricSystem = MetricSystem = CurrentMetricSystem;
        int _metricSystemCurrent = MetricSystem;
        
        // The loop has no exit, so syncing lasts as long as the coroutine keeps running.
        while (true)
        {
            // Within a tick, push comes before pull. For example, if MetricSystem is set from 0 to
            // 1, the first check calls OnNumberTypeChange(1). The second check fires only if the
            // editor value moved away from its shadow, and then it copies that value into
            // MetricSystem and both shadows.
            yield return new WaitForSeconds(0.2f);
            
            // Measure
            if (_metricSystem != MetricSystem)
            {
                _metricSystem = MetricSystem;
                UGlobalParameters.handler.OnNumberTypeChange(MetricSystem);
            }
            
            if (_metricSystemCurrent != CurrentMetricSystem)
            {
                _metricSystemCurrent = CurrentMetricSystem;
                _metricSystem = _metricSystemCurrent;
                MetricSystem = _metricSystemCurrent;
            }


            // Snaps
            if (_moveSnaps != MoveSnaps)
            {
                _moveSnaps = MoveSnaps;
                URGui.SetupShowSnapsStatic(_moveSnaps);
            }

            if (_moveSnapsCurrent != CurrentMoveSnaps)
            {
                // Snaps are read from EditSettings.MoveSnaps but pushed through
                // URGui.SetupShowSnapsStatic.
                _moveSnapsCurrent = MoveSnaps = CurrentMoveSnaps;
                _moveSnaps = _moveSnapsCurrent;
            }

            // block
            if (_blockWallsThis != BlockWalls)
            {
                // For block, substrate and grid, a push also sets the editor shadow to the
                // requested value. If the editor reports something else afterwards, the pull check
                // copies that value back into the property.
                _blockWallsCurrent = _blockWallsThis = BlockWalls;
                URGui.handler.OnConstructModeLock(BlockWalls);
            }

            if (_blockWallsCurrent != CurrentBlockWalls)
            {
                _blockWallsThis = _blockWallsCurrent = CurrentBlockWalls;
                BlockWalls = _blockWallsThis;
            }

            // Substrate
            if (_showSubstrateThis != ShowSubstrate)
            {
                _showSubstrateCurrent = _showSubstrateThis = ShowSubstrate;
                SubstrateControl.handler.OnShowSubstrate(ShowSubstrate);
            }

            if (_showSubstrateCurrent != CurrentSubstrateSHowed)
            {
                _showSubstrateThis = _showSubstrateCurrent = CurrentSubstrateSHowed;
                ShowSubstrate = _showSubstrateThis;
            }

            // Grid
            if (_showGridThis != ShowGrid)
            {
                _showGridCurrent = _showGridThis = ShowGrid;
                // The grid flag is written straight onto the current flat, and the write is
                // skipped when there is no flat.
                if (flatSubscriber.CurrentFlat != null)
                    flatSubscriber.CurrentFlat.showGrid = ShowGrid;
            }

            if (_showGridCurrent != CurrentShowGrid)
            {
                _showGridThis = _showGridCurrent = CurrentShowGrid;
                ShowGrid = _showGridThis;
            }


            // Walls Inner
            if (_showInnerWallSizes != ShowInnerWallSizes)
            {
                // For wall sizes, a push updates only the property shadow. The editor shadow
                // catches up in a later pull check, once the flat reports the new value.
                _showInnerWallSizes = ShowInnerWallSizes;
                if (flatSubscriber.CurrentFlat != null)
                    flatSubscriber.CurrentFlat.DrawInnerSizes = _showInnerWallSizes;
                // The flat's flag is set before URGui is asked to update the inner size drawing,
                // so the update sees the new flag.
                URGui.handler.UpdateDrawInnerSizes(true);
            }

            if (_showInnerWallSizesCurrent != CurrentShowInnerWallSizes)
            {
                _showInnerWallSizesCurrent = CurrentShowInnerWallSizes;
                _showInnerWallSizes = _showInnerWallSizesCurrent;
                ShowInnerWallSizes = _showInnerWallSizes;
            }

            // Walls Outer
            if (_showOuterWallSizes != ShowOuterWallSizes)
            {
                _showOuterWallSizes = ShowOuterWallSizes;
                if (flatSubscriber.CurrentFlat != null)
                    flatSubscriber.CurrentFlat.DrawOuterSizes = _showOuterWallSizes;
                URGui.handler.UpdateDrawSizes(true);
            }

            if (_showOuterWallSizesCurrent != CurrentShowOuterWallSizes)
            {
                _showOuterWallSizesCurrent = CurrentShowOuterWallSizes;
                _showOuterWallSizes = _showOuterWallSizesCurrent;
                ShowOuterWallSizes = _showOuterWallSizes;
            }
        }
    }
}
