@echo off
rem Upscaler sample package: the start file the project button names
echo Upscaler is running in %~dp0
