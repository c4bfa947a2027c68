// The game's code names the FlatBuffers runtime "FlatBuffers" (its own modified copy of it); the served runtime is the
// Google.FlatBuffers package, and the project's additions to it live in that namespace (FlatBufferBuilderPool,
// FlatBuffersExtensions). Its types are visible in every file, as the code expects of its runtime.
global using Google.FlatBuffers;
global using FlatBuffers = Google.FlatBuffers;
