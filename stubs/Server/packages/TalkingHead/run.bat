@echo off
rem TalkingHead sample package: the start file the project button names
echo TalkingHead is running in %~dp0
