@echo off
rem VoiceClone sample package: the start file the project button names
echo VoiceClone is running in %~dp0
