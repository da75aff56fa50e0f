using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

namespace ProjectX.Player {
    /// <summary>
    /// Networked movement with client-side prediction and server reconciliation.
    /// The owner (the local player, or the server for its own characters) samples the inputs every
    /// fixed step and applies them at once. A client keeps each step's inputs and predicted results
    /// under a stamp and sends the inputs to the server, which applies them and sends back its
    /// results with the stamp of the last input it processed. The client then drops the inputs the
    /// server has seen and, if the server's result differs from what was predicted for that stamp,
    /// starts again from the server's result and replays the inputs the server has not seen yet.
    /// Copies that are neither owned nor authoritative follow the server's results through the
    /// Update* hooks.
    /// </summary>
    public abstract class NetworkMovement : NetworkBehaviour {
        /// <summary>
        /// One fixed step of movement input, as sampled by the owner and sent to the server.
        /// </summary>
        public struct Inputs {
            public float sides;
            public float forward;
            public float yaw;
            public float pitch;
            public float camYaw;
            public float camPitch;
            public float vertical;
            public bool sprint;
            public bool fastWalk;
            public bool walk;
        }

        /// <summary>
        /// The outcome of applying one step of inputs.
        /// </summary>
        public struct Results {
            public Vector3 position;
            public Quaternion rotation;
            public bool walking;
            public bool fastWalking;
            public bool sprinting;
            public bool moveInputActive;
            public int turnState;
        }

        // One recorded step that the server has not acknowledged yet.
        private struct InputRecord {
            public Inputs inputs;
            public Results results;
            public int stamp;
        }

        // With no answer from the server the oldest steps are dropped, about 2.5 s at 50 steps a second.
        private const int MAX_PENDING_INPUTS = 128;
        // A predicted position within 1 cm and a rotation within 1 degree of the server's count as right.
        private const float POSITION_TOLERANCE = 0.01f;
        private const float ROTATION_TOLERANCE = 1f;

        private Inputs inputs;
        private Results results;
        private Results serverResults;
        private bool hasServerResults = false;

        private List<InputRecord> pendingInputs = new List<InputRecord>();
        private int inputStamp = 0;             // Stamp of the last step sampled by the owner.
        private int lastAckedStamp = 0;         // Stamp of the last results received from the server.
        private int lastProcessedStamp = 0;     // Server: stamp of the last input applied.
        private int ignoreAcksUpTo = 0;         // Acknowledgements of steps taken before a respawn are ignored.
        private bool wasIdle = true;

        /// <summary>
        /// True where this copy's own inputs drive the movement: the local player, or a character the
        /// server runs itself (bots).
        /// </summary>
        public virtual bool HasAuth {
            get { return isLocalPlayer || hasAuthority; }
        }

        public override void OnStartServer() {
            base.OnStartServer();

            ResetMovementState();
        }

        public override void OnStartClient() {
            base.OnStartClient();

            if (!isServer) {
                ResetMovementState();
            }
        }

        public override void OnStartLocalPlayer() {
            base.OnStartLocalPlayer();

            ResetMovementState();
        }

        /// <summary>
        /// Movement runs at the fixed step only, so the owner and the server simulate the same steps.
        /// </summary>
        protected virtual void Update() {
        }

        protected virtual void FixedUpdate() {
            if (HasAuth) {
                StepOwnedMovement();
            } else if (!isServer && hasServerResults) {
                // A remote copy eases towards the server's latest pose every step.
                UpdatePosition(serverResults.position);
                UpdateRotation(serverResults.rotation);
            }
        }

        /// <summary>
        /// The start pose after a spawn or respawn. Steps predicted before it are forgotten, and their
        /// acknowledgements will not pull the character back.
        /// </summary>
        public void SetStartPosition(Vector3 position) {
            results.position = position;
            serverResults.position = position;
            pendingInputs.Clear();
            ignoreAcksUpTo = inputStamp;
        }

        public void SetStartRotation(Quaternion rotation) {
            results.rotation = rotation;
            serverResults.rotation = rotation;
        }

        #region Owner

        /// <summary>
        /// One step of the owner: sample, predict, then record and send (client) or publish (server).
        /// A run of idle steps is not sent; only the first idle step goes out, so the server stops too.
        /// </summary>
        protected void StepOwnedMovement() {
            GetInputs(ref inputs);

            bool idle = IsIdleInput(inputs);
            if (idle && wasIdle) {
                Idle();
                return;
            }
            wasIdle = idle;

            UpdateResults(ref inputs);
            inputStamp++;

            if (isServer) {
                // The server's own prediction is the authority.
                lastProcessedStamp = inputStamp;
                CallRpcReceiveResults(results, inputStamp);
                return;
            }

            InputRecord record = new InputRecord();
            record.inputs = inputs;
            record.results = results;
            record.stamp = inputStamp;
            pendingInputs.Add(record);
            if (pendingInputs.Count > MAX_PENDING_INPUTS) {
                pendingInputs.RemoveAt(0);
            }

            CallCmdSendInputs(inputs, inputStamp);
        }

        private static bool IsIdleInput(Inputs stepInputs) {
            return stepInputs.forward == 0f && stepInputs.sides == 0f && stepInputs.vertical == 0f
                && !stepInputs.walk && !stepInputs.fastWalk && !stepInputs.sprint;
        }

        #endregion

        #region Server

        [Command]
        void CmdSendInputs(Inputs clientInputs, int stamp) {
            // Without a server behind it the call would move this copy twice.
            if (!isServer) {
                return;
            }

            ServerApplyInputs(clientInputs, stamp);
        }

        /// <summary>
        /// Applies a client's step. A stamp that is not newer than the last one applied is dropped, so
        /// a repeated or late input is never applied twice.
        /// </summary>
        protected void ServerApplyInputs(Inputs clientInputs, int stamp) {
            if (stamp <= lastProcessedStamp) {
                return;
            }

            inputs = clientInputs;
            UpdateResults(ref inputs);
            lastProcessedStamp = stamp;

            CallRpcReceiveResults(results, stamp);
        }

        #endregion

        #region Client

        [ClientRpc]
        void RpcReceiveResults(Results authResults, int stamp) {
            // The server (and a host's own copy) already holds these results.
            if (isServer) {
                return;
            }

            ClientReceiveResults(authResults, stamp);
        }

        /// <summary>
        /// Results from the server. Results older than ones already received are dropped.
        /// </summary>
        protected void ClientReceiveResults(Results authResults, int stamp) {
            if (HasAuth) {
                ReconcileWithServer(authResults, stamp);
                return;
            }

            if (stamp <= lastAckedStamp) {
                return;
            }
            lastAckedStamp = stamp;

            serverResults = authResults;
            hasServerResults = true;

            // Discrete state is pushed once per result; the pose is eased in FixedUpdate.
            UpdateSprinting(authResults.sprinting);
            UpdateFastWalk(authResults.fastWalking);
            UpdateWalking(authResults.walking);
            UpdateTurn(authResults.turnState);
            UpdateMoveInputActive(authResults.moveInputActive);
        }

        /// <summary>
        /// Drops the steps up to the acknowledged stamp. If the prediction for that stamp does not
        /// match the server, the server's result is taken and every step not yet acknowledged is
        /// replayed from it (isReplaying = true), in order.
        /// </summary>
        protected void ReconcileWithServer(Results authResults, int stamp) {
            if (stamp <= lastAckedStamp) {
                return;
            }
            lastAckedStamp = stamp;

            bool found = false;
            InputRecord acked = new InputRecord();
            while (pendingInputs.Count > 0 && pendingInputs[0].stamp <= stamp) {
                if (pendingInputs[0].stamp == stamp) {
                    acked = pendingInputs[0];
                    found = true;
                }
                pendingInputs.RemoveAt(0);
            }

            if (stamp <= ignoreAcksUpTo) {
                return;
            }

            serverResults = authResults;
            hasServerResults = true;

            if (found && ResultsMatch(acked.results, authResults)) {
                return;
            }

            ReplayPendingInputs(authResults);
        }

        private void ReplayPendingInputs(Results startResults) {
            Results replayed = startResults;

            if (pendingInputs.Count == 0) {
                // Nothing left to replay: a step without input puts the character on the server's pose.
                Inputs still = new Inputs();
                still.camYaw = inputs.camYaw;
                still.camPitch = inputs.camPitch;
                replayed.position = Move(still, replayed, true);
                replayed.rotation = Rotate(still, replayed, true);
            }

            for (int i = 0; i < pendingInputs.Count; i++) {
                InputRecord record = pendingInputs[i];

                // The gait and turn of a step come from its inputs and were settled when it was
                // predicted; only the pose is simulated again.
                replayed.walking = record.results.walking;
                replayed.fastWalking = record.results.fastWalking;
                replayed.sprinting = record.results.sprinting;
                replayed.moveInputActive = record.results.moveInputActive;
                replayed.turnState = record.results.turnState;

                replayed.position = Move(record.inputs, replayed, true);
                replayed.rotation = Rotate(record.inputs, replayed, true);

                record.results = replayed;
                pendingInputs[i] = record;
            }

            results = replayed;
        }

        private static bool ResultsMatch(Results predicted, Results authoritative) {
            if ((predicted.position - authoritative.position).sqrMagnitude > POSITION_TOLERANCE * POSITION_TOLERANCE) {
                return false;
            }

            return Quaternion.Angle(predicted.rotation, authoritative.rotation) <= ROTATION_TOLERANCE;
        }

        #endregion

        #region UNET Call Commands/RPC's

        // The [Command] and [ClientRpc] above, written out as the UNet weaver would, so that they
        // travel as messages. The arguments go in the order the handlers read them back.

        static int kCmdCmdSendInputs = 1485226067;
        static int kRpcRpcReceiveResults = 1730926618;

        void CallCmdSendInputs(Inputs clientInputs, int stamp) {
            // On a host the server is local, so the command runs directly.
            if (isServer) {
                CmdSendInputs(clientInputs, stamp);
                return;
            }

            // Not spawned on a network: there is no server to tell.
            if (!isClient) {
                return;
            }

            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)MsgType.Command);
            writer.WritePackedUInt32((uint)kCmdCmdSendInputs);
            writer.Write(netId);
            writer.Write(clientInputs.sides);
            writer.Write(clientInputs.forward);
            writer.Write(clientInputs.yaw);
            writer.Write(clientInputs.pitch);
            writer.Write(clientInputs.camYaw);
            writer.Write(clientInputs.camPitch);
            writer.Write(clientInputs.vertical);
            writer.Write(clientInputs.sprint);
            writer.Write(clientInputs.fastWalk);
            writer.Write(clientInputs.walk);
            writer.Write(stamp);
            SendCommandInternal(writer, Channels.DefaultReliable, "CmdSendInputs");
        }

        void CallRpcReceiveResults(Results authResults, int stamp) {
            // Only a server has clients to tell.
            if (!isServer) {
                return;
            }

            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)MsgType.Rpc);
            writer.WritePackedUInt32((uint)kRpcRpcReceiveResults);
            writer.Write(netId);
            writer.Write(authResults.position);
            writer.Write(authResults.rotation);
            writer.Write(authResults.walking);
            writer.Write(authResults.fastWalking);
            writer.Write(authResults.sprinting);
            writer.Write(authResults.moveInputActive);
            writer.Write(authResults.turnState);
            writer.Write(stamp);
            SendRPCInternal(writer, Channels.DefaultReliable, "RpcReceiveResults");
        }

        #endregion

        #region Movement Hooks

        /// <summary>
        /// Applies one step of inputs: the gait first (sprint, fast walk, walk, each settled before
        /// the next), then Move before Rotate and Turn, which read what Move worked out.
        /// </summary>
        protected virtual void UpdateResults(ref Inputs inputs) {
            results.sprinting = Sprint(inputs, results);
            results.fastWalking = FastWalk(inputs, results);
            results.walking = Walk(inputs, results);

            results.position = Move(inputs, results);
            results.rotation = Rotate(inputs, results);
            results.turnState = Turn(inputs, results);
            results.moveInputActive = MoveInputActive(inputs, results);

            UpdateIdling();
        }

        public virtual void GetInputs(ref Inputs inputs) {
        }

        /// <summary>
        /// A step the owner skipped because there was no input.
        /// </summary>
        public virtual void Idle() {
            results.walking = false;
            results.fastWalking = false;
            results.sprinting = false;
            results.moveInputActive = false;
        }

        protected virtual void UpdateIdling() {
        }

        public virtual Vector3 Move(Inputs inputs, Results current, bool isReplaying = false) {
            return transform.position;
        }

        public virtual Quaternion Rotate(Inputs inputs, Results current, bool isReplaying = false) {
            return transform.rotation;
        }

        public virtual int Turn(Inputs inputs, Results current) {
            return current.turnState;
        }

        public virtual bool MoveInputActive(Inputs inputs, Results current) {
            return (inputs.forward != 0.0f) || (inputs.sides != 0.0f);
        }

        public virtual bool Walk(Inputs inputs, Results current) {
            return inputs.walk;
        }

        public virtual bool FastWalk(Inputs inputs, Results current) {
            return inputs.fastWalk;
        }

        public virtual bool Sprint(Inputs inputs, Results current) {
            return inputs.sprint;
        }

        public virtual void UpdatePosition(Vector3 newPosition) {
            transform.position = newPosition;
        }

        public virtual void UpdateRotation(Quaternion newRotation) {
            transform.rotation = newRotation;
        }

        public virtual void UpdateTurn(int turnState) {
        }

        public virtual void UpdateMoveInputActive(bool moveInputActive) {
        }

        public virtual void UpdateWalking(bool walk) {
        }

        public virtual void UpdateFastWalk(bool fastWalk) {
        }

        public virtual void UpdateSprinting(bool sprinting) {
        }

        #endregion

        private void ResetMovementState() {
            results = new Results();
            results.position = transform.position;
            results.rotation = transform.rotation;
            serverResults = results;
            hasServerResults = false;

            pendingInputs.Clear();
            inputStamp = 0;
            lastAckedStamp = 0;
            lastProcessedStamp = 0;
            ignoreAcksUpTo = 0;
            wasIdle = true;
        }
    }
}
